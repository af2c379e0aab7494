/*
 * Manages representative links between contacts and companies in a list shared by every instance
 * and seeded once. Reads project each entry into a new object, and the company filter and paging
 * build on that projection in turn. SaveChanges updates a matching entry field by field or appends
 * a new one with an id from GetNewId, and DeleteRepresentitive removes by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Shared.Models.Contacts;
using LorvaTec.Shared.Data;

namespace ClientManagementModule.MockClientService.Contacts
{
    public class RepresentitvesService : IRepresentitvesService
    {
        /// <summary>
        /// Static, so deletions and saves made through one instance are seen by all others.
        /// </summary>
        private static List<Representitive> dataStore;

        public RepresentitvesService()
        {
            // Only the first construction seeds the four entries, all under company 1.
            if (dataStore == null)
                dataStore = new List<Representitive>
                            {
                                new Representitive
                                {
                                    Id = 1,
                                    ContactId = 2,
                                    RepresentitiveId = 1,
                                    CompanyId = 1,
                                    Active = true
                                },
                                new Representitive
                                {
                                    Id = 2,
                                    ContactId = 3,
                                    RepresentitiveId = 1,
                                    CompanyId = 1,
                                    Active = false
                                },
                                new Representitive
                                {
                                    Id = 3,
                                    ContactId = 1,
                                    RepresentitiveId = 2,
                                    CompanyId = 1,
                                    Active = false
                                },
                                new Representitive
                                {
                                    Id = 4,
                                    ContactId = 4,
                                    RepresentitiveId = 2,
                                    CompanyId = 1,
                                    Active = true
                                }
                            };
        }

        /// <summary>
        ///     Returns a new id to use for saving a new item.
        /// </summary>
        /// <returns></returns>
        private int GetNewId()
        {
            // Starting at -1 makes an empty store give 0; with the seeded ids 1 to 4 the loop ends
            // at 4 and the result is 5.
            var result = -1;
            foreach (var item in dataStore)
                result = Math.Max(result, item.Id);
            result++;

            return result;
        }

        /// <summary>
        ///     Deletes a representitive in the data store.
        /// </summary>
        /// <param name="repId"></param>
        /// <returns></returns>
        public Task DeleteRepresentitive(int repId)
        {
            return Task.Run(() =>
                            {
                                // An id with no match leaves the store as it was; only the first
                                // match is removed.
                                var existing = dataStore.Where(rep => rep.Id == repId);
                                if (existing.Any())
                                    dataStore.Remove(existing.First());
                            });
        }

        /// <summary>
        ///     Returns a list of all representitives.
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<Representitive>> GetRepresentitives()
        {
            // StartNew returns the query unevaluated, so copies are made when the caller
            // enumerates it, once per enumeration.
            return await Task.Factory.StartNew(() => dataStore.Select(v => new Representitive
                                                                           {
                                                                               Id = v.Id,
                                                                               ContactId = v.ContactId,
                                                                               RepresentitiveId = v.RepresentitiveId,
                                                                               CompanyId = v.CompanyId,
                                                                               Active = v.Active
                                                                           }));
        }

        /// <summary>
        ///     Returns a list of all representitives for the supplied company id.
        /// </summary>
        /// <param name="companyId"></param>
        /// <returns></returns>
        public async Task<IEnumerable<Representitive>> ReturnRepresentitivesByCompany(int companyId)
        {
            var representitives = await GetRepresentitives();
            // Filters the copies, not the stored entries; company 1 yields all four seeded entries
            // and any other company none.
            return representitives.Where(v => v.CompanyId == companyId);
        }

        /// <summary>
        ///     Retursn a list of representitives
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="pageNumber"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public async Task<PagedData<Representitive>> ReturnPagedRepresentitives(int companyId, int pageNumber,
            int pageSize)
        {
            var data = await ReturnRepresentitivesByCompany(companyId);
            // Page numbers start at 1: page 2 with size 3 skips 3 items. Page 0 gives a negative
            // skip, which Skip treats as skipping nothing.
            var skip = (pageNumber - 1)*pageSize;
            // Count enumerates the query once, and Skip and Take below enumerate it again, each
            // time making fresh copies.
            var totalResult = data.Count();
            // With four entries and size 3, page 1 reports more (4 > 3) and page 2 does not (4 > 6
            // is false), returning one item.
            var hasMoreResult = totalResult > skip + pageSize;

            return new PagedData<Representitive>(data.Skip(skip).Take(pageSize), totalResult, hasMoreResult);
        }

        /// <summary>
        ///     Saves changes to a representative.
        /// </summary>
        /// <param name="rep"></param>
        /// <returns></returns>
        public Task SaveChanges(Representitive rep)
        {
            return Task.Run(() =>
                            {
                                // SingleOrDefault throws if more than one stored entry shares the
                                // id; ids from the seed and from GetNewId are distinct and updates
                                // never change an Id, so this does not arise from this class
                                // alone.
                                var existing = dataStore.Where(item => item.Id == rep.Id).SingleOrDefault();
                                if (existing != null)
                                {
                                    // The stored object is changed in place and keeps its Id;
                                    // these four fields are the only ones the update touches.
                                    existing.RepresentitiveId = rep.RepresentitiveId;
                                    existing.Active = rep.Active;
                                    existing.CompanyId = rep.CompanyId;
                                    existing.ContactId = rep.ContactId;
                                }
                                else
                                {
                                    // Any id on rep that has no match, negative or not, is
                                    // replaced by a fresh one; rep itself is not updated and the
                                    // Task carries no value, so the caller does not learn the new
                                    // id from this call.
                                    dataStore.Add(new Representitive
                                                  {
                                                      Id = GetNewId(),
                                                      RepresentitiveId = rep.RepresentitiveId,
                                                      Active = rep.Active,
                                                      CompanyId = rep.CompanyId,
                                                      ContactId = rep.ContactId
                                                  });
                                }
                            });
        }
    }
}
