/*
 * Looks up reference data (representatives, properties, service types, animal types, stock
 * classes, breeds, products and genders) through per-entity sync objects whose ReturnData yields
 * the rows. Most parameterless methods open a context with Helper.CreateLabLiteContext inside a
 * using block and pass it to a context-taking overload, so the context is disposed when the method
 * returns. Only the two ReturnServiceTypesByCompany overloads and
 * ReturnAnimalTypeByServiceTypeCompany call ToList before that happens. Single-item lookups filter
 * a list and return its first match or null. Stock classes and breeds come from a ReturnData
 * overload that takes no context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using FecpakG2DataSync.Sync.Interface;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Entities;

namespace FecpakG2DataSync.Sync
{
    public partial class SharedSyncData
    {
        #region Representative
        /// <summary>
        /// Joins representatives to client-company-representative links on Id = RepId and keeps the
        /// links for the given client and company. It returns the first matching representative, or
        /// null when there is none.
        /// </summary>
        public Representative ReturnClientCompanyRepresentative(int clientId, int companyId)
        {
            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                var reps = representativeSync.ReturnData(context).Join(clientCompanyRepSync.ReturnData(context),
                    r => r.Id,
                    ccr => ccr.RepId,
                    (r, ccr) => new
                    {
                        r,
                        ccr
                    }).Where(c => c.ccr.ClientId == clientId && c.ccr.CompanyId == companyId)
                    .Select(c => c.r);

                // Any and First each enumerate the query, so the join and filter run twice when a
                // match exists.
                if (reps.Any())
                {
                    return reps.First();
                }

                return null;
            }
        }

        public IEnumerable<Representative> ReturnCompanyRepresentatives(int companyId)
        {
            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                // Filters on the representative's own CompanyId, so no client link is involved
                // here.
                return representativeSync.ReturnData(context).Where(r => r.CompanyId == companyId);
            }
        }
        #endregion
        #region Property Lookup
        public IEnumerable<PropertyLookup> ReturnProperties(DbContext context)
        {
            return propertySync.ReturnData(context).Select(v => v);
        }

        /// <summary>
        /// Builds one page of submissions, newest DateReceived first. TotalRecords holds the count
        /// before paging so callers can work out the number of pages.
        /// </summary>
        public PagedData<TestSubmissionFull> ReturnSubmissionsPaged(int pageNumber, int pageSize)
        {
            PagedData<TestSubmissionFull> data = new PagedData<TestSubmissionFull>();
            var submissions = ReturnSubmissions().OrderByDescending(v => v.DateReceived);
            data.TotalRecords = submissions.Count();
            // pageNumber is 1-based: page 3 with pageSize 20 gives pageIndex 40, so records 41 to
            // 60 are taken.
            var pageIndex = (pageNumber - 1) * pageSize;
            data.Records = submissions.Skip(pageIndex).Take(pageSize);
            return data;
        }

        public IEnumerable<PropertyLookup> ReturnProperties()
        {
            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                return ReturnProperties(context).Select(v => v);
            }
        }

        public PropertyLookup ReturnProperty(int id)
        {
            var matches = ReturnProperties().Where(v => v.PropertyID == id);
            if (matches.Any())
            {
                return matches.First();
            }

            return null;
        }

        public IEnumerable<PropertyLookup> ReturnClientProperties(int clientId)
        {
            // Results are ordered by PropertyID, so a client's properties come back in a stable
            // order.
            return ReturnProperties().Where(v => v.ClientID == clientId).OrderBy(v => v.PropertyID);
        }

        public PropertyLookup ReturnClientProperty(int clientId, int? propertyId)
        {
            // Searches only this client's properties, so an id that belongs to another client
            // gives null.
            var matches = ReturnClientProperties(clientId).Where(v => v.PropertyID == propertyId);
            if (matches.Any())
            {
                return matches.First();
            }

            return null;
        }
        #endregion

        #region Service Types
        public IEnumerable<ServiceType> ReturnServiceTypes(DbContext context)
        {
            return serviceTypeSync.ReturnData(context).Select(v => v);
        }

        public IEnumerable<ServiceType> ReturnServiceTypes()
        {
            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                return ReturnServiceTypes(context).Select(v => v);
            }
        }

        /// <summary>
        /// Joins service types to client-company rows and keeps those for the given client and
        /// company. Distinct drops a service type that is repeated across several matching rows.
        /// ToList materializes the result while the context is still open.
        /// </summary>
        public IEnumerable<ServiceType> ReturnServiceTypesByCompany(int clientId, int companyId)
        {
            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                // st.Id is cast to int? so its key type matches the nullable ServiceTypeId; a row
                // with a null ServiceTypeId matches no service type.
                return ReturnServiceTypes(context).Join(clientCompanySync.ReturnData(context),
                    st => (int?)st.Id,
                    cc => cc.ServiceTypeId,
                    (st, cc) => new { st, cc }).Where(c => c.cc.ClientId == clientId && c.cc.CompanyId == companyId).Select(c => c.st).Distinct().ToList();
            }
        }

        /// <summary>
        /// Uses the same join as the overload above but filters by company only, so service types
        /// linked through any client of that company are each included once.
        /// </summary>
        public IEnumerable<ServiceType> ReturnServiceTypesByCompany(int companyId)
        {
            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                return ReturnServiceTypes(context).Join(clientCompanySync.ReturnData(context),
                    st => (int?)st.Id,
                    cc => cc.ServiceTypeId,
                    (st, cc) => new { st, cc }).Where(c => c.cc.CompanyId == companyId).Select(c => c.st).Distinct().ToList();
            }
        }
        #endregion

        #region Animal Types
        /// <summary>
        /// Returns the animal types linked to the service type through the service-type/animal-type
        /// rows, distinct and sorted by Name. The only filter is serviceTypeId.
        /// </summary>
        public IEnumerable<AnimalType> ReturnAnimalTypeByServiceTypeCompany(int serviceTypeId)
        {
            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                return (from a in ReturnAnimalTypes(context) join stat in serviceTypeAnimalTypeSync.ReturnData(context) on a.Id equals stat.AnimalTypeId where stat.ServiceTypeId == serviceTypeId orderby a.Name select a).Distinct().ToList();
            }
        }
        #endregion

        #region Stock Class
        public IEnumerable<StockClass> ReturnStockClasses()
        {
            return stockClassSync.ReturnData().Select(v => v);
        }

        public IEnumerable<StockClass> ReturnStockClassesByAnimalType(int animalTypeId)
        {
            // Stock classes are sorted by SortOrder, with Name breaking ties.
            return ReturnStockClasses().Where(v => v.AnimalTypeId == animalTypeId).OrderBy(v => v.SortOrder).ThenBy(v => v.Name);
        }

        public IEnumerable<Breed> ReturnAllBreeds()
        {
            return breedSync.ReturnData().Select(v => v);
        }

        /// <summary>
        /// Keeps breeds of the animal type that are shared (ClientId null) or owned by this client,
        /// so one client's own breeds never appear for another. Results are ordered by IsCommon,
        /// then SortOrder, then Name.
        /// </summary>
        public IEnumerable<Breed> ReturnBreedsByAnimalTypeClient(int animalTypeId, int clientId)
        {
            return ReturnAllBreeds().Where(v => v.AnimalTypeId == animalTypeId && (v.ClientId == null || v.ClientId == clientId)).OrderBy(v => v.IsCommon).ThenBy(v => v.SortOrder).ThenBy(v => v.Name);
        }

        public Breed ReturnBreed(int breedId)
        {
            // Searches the full breed list regardless of animal type or client.
            var matches = ReturnAllBreeds().Where(v => v.Id == breedId);
            if (matches.Any())
            {
                return matches.First();
            }

            return null;
        }

        #endregion

        #region Product
        public IEnumerable<Product> ReturnProducts(DbContext context)
        {
            return productSync.ReturnData(context).Select(v => v);
        }

        /// <summary>
        /// Opens its own context and hands it to the context-taking overload, in the same way as
        /// ReturnProperties and ReturnServiceTypes.
        /// </summary>
        public IEnumerable<Product> ReturnProducts()
        {
            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                return ReturnProducts(context).Select(v => v);
            }
        }
        #endregion

        #region Gender
        public IEnumerable<Gender> ReturnGenders(DbContext context)
            {
            return genderSync.ReturnData(context).Select(v => v);
            }

        public IEnumerable<Gender> ReturnGenders()
            {
            using (var context = Helpers.Helper.CreateLabLiteContext())
                {
                return ReturnGenders(context).Select(v => v);
                }
            }

        /// <summary>
        /// Searches all genders for the given Id and returns the first match, or null if none
        /// matches.
        /// </summary>
        public Gender ReturnGender(int id)
            {
             var matches = ReturnGenders().Where(v => v.Id == id);
            if (matches.Any())
                {
                return matches.First();
                }

            return null;
            }

        #endregion
        }
}
