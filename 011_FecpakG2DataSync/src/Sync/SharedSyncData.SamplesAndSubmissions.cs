/*
 * Reads samples, test submissions, products, animal types and other lookups from a LabLite context
 * through per-entity sync objects, and builds flat sample and submission views by turning each
 * foreign key into a display name. Most reads come in pairs: one overload takes a DbContext and
 * runs the query, and the other opens a context with Helper.CreateLabLiteContext, calls the first
 * and disposes the context. Breeds and clients created here get negative ids, one below the
 * smallest negative id already stored and never above -11. AddClient validates its input first,
 * then routes clients that already have a negative id to UpdateClient and inserts the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using ObvoTia.Helpers;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync.Interface;
using FecpakG2DataSync.Validation.Shared;

namespace FecpakG2DataSync.Sync
{
    public partial class SharedSyncData
    {
        #region ReturnData
        public IEnumerable<Product> ReturnProducts(int clientId, int companyId, int animalTypeId)
        {
            using (FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext())
            {
                // Each product is joined to its animal-type links, then its company links, then
                // each company's client links, and filtered so all three match the arguments. A
                // product reached through several matching rows appears once per row, and Distinct
                // collapses those into one entry. ToList runs the whole query while the context is
                // still open.
                return
                    ReturnProducts(context)
                        .Join(animalTypeProductSync.ReturnData(context), p => p.Id, atp => atp.ProductId, (p, atp) => new { p, atp })
                        .Join(companyProductSync.ReturnData(context), c => c.p.Id, cp => cp.ProductId, (c, cp) => new { c, cp })
                        .Join(clientCompanySync.ReturnData(context), c => c.cp.CompanyId, cc => cc.CompanyId, (c, cc) => new { c, cc })
                        .Where(c => c.c.c.atp.AnimalTypeId == animalTypeId && c.cc.ClientId == clientId && c.cc.CompanyId == companyId)
                        .OrderBy(c => c.c.c.p.SortOrder)
                        .ThenBy(c => c.c.c.p.Name)
                        .Select(c => c.c.c.p)
                        .Distinct()
                        .ToList();
            }
        }

        public IEnumerable<SampleFull> ReturnSamples(DbContext context)
        {
            var vals = sampleFullSync.ReturnData(context);
            return vals.Select(v => v);
        }

        public IEnumerable<SampleFull> ReturnSamples()
        {
            using (FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext())
            {
                return ReturnSamples(context).Select(v => v);
            }
        }

        public SampleFull ReturnSample(DbContext context, Int32 id)
        {
            // Matches on SampleId, the sample's own key, and returns the first match or null when
            // none exists.
            var vals = ReturnSamples(context).Where(v => v.SampleId == id);
            if (vals.Any())
            {
                return vals.First();
            }

            return null;
        }

        public SampleFull ReturnSample(Int32 id)
        {
            using (FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext())
            {
                return ReturnSample(context, id);
            }
        }

        public IEnumerable<SampleFull> ReturnSamplesForSubmission(DbContext context, Int32 labId)
        {
            // Samples belong to a submission through LabId, so this returns every sample carrying
            // the given lab id, or an empty sequence.
            return ReturnSamples(context).Where(v => v.LabId == labId);
        }

        public IEnumerable<SampleFull> ReturnSamplesForSubmission(Int32 labId)
        {
            using (FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext())
            {
                return ReturnSamplesForSubmission(context, labId);
            }
        }

        public SampleView ReturnSampleView(Int32 id)
        {
            // Returns null when the sample is missing. Otherwise it copies the sample's own
            // fields, then resolves each reference separately, so a lookup that finds nothing
            // leaves only that name unset.
            SampleFull sample = this.ReturnSample(id);

            if (sample == null)
            {
                return null;
            }

            SampleView view = new SampleView()
            {
                SampleId = sample.SampleId,
                LabId = sample.LabId,
                Priority = sample.Priority,
                ContractNumber = sample.ContractNumber,
                IsIndividual = sample.IsIndividual,
                LastTreated = sample.LastTreated,
                SampleComments = sample.SampleComments,
                AllPhotosAdded = sample.AllPhotosAdded,
                DateSampleCollected = sample.DateSampleCollected,
                DateOfBirth = sample.DateOfBirth,
                YearOfBirth = sample.YearOfBirth,
                StockPerfomanceConcern = sample.StockPerfomanceConcern
            };

            // SampleTypeId is looked up without a null check, while the nullable ids below are
            // checked before .Value is read.
            SampleType sampleType = this.ReturnSampleType(sample.SampleTypeId);
            if (sampleType != null)
            {
                view.SampleTypeName = sampleType.Name;
            }

            if (sample.DrenchId != null)
            {
                Drench drench = this.ReturnDrench(sample.DrenchId.Value);

                if (drench != null)
                {
                    view.DrenchName = drench.Name;
                }
            }
            if (sample.IndividualId != null)
            {
                Individual individual = this.ReturnIndividual(sample.IndividualId.Value);

                if (individual != null)
                {
                    view.IndividualName = individual.Name;
                    // Gender is resolved only when the individual was found and has a GenderId, so
                    // a missing individual also leaves Gender unset.
                    if (individual.GenderId != null)
                    {
                        Gender gender = this.ReturnGender(individual.GenderId.Value);
                        if (gender != null)
                        {
                            view.Gender = gender.Name;
                        }
                    }
                }
            }
            if (sample.MobId != null)
            {
                Mob mob = this.ReturnMob(sample.MobId.Value);

                if (mob != null)
                {
                    view.MobName = mob.Name;
                }
            }
            if (sample.PaddockId != null)
            {
                PaddockLookup paddock = this.ReturnPaddock(sample.PaddockId.Value);

                if (paddock != null)
                {
                    view.PaddockName = paddock.PaddockName;
                }
            }
            if (sample.StockConditionId != null)
            {
                StockConditionLookup stockCondition = this.ReturnStockCondition(sample.StockConditionId.Value);

                if (stockCondition != null)
                {
                    view.StockConditionName = stockCondition.ConditionName;
                }
            }

            return view;
        }

        public Breed SaveNewBreed(string newBreedName, int animalTypeId, int clientId)
        {
            // A breed whose name matches case-insensitively within the same animal type and client
            // is returned as is, and nothing is added.
            var existBreeds = ReturnBreedsByAnimalTypeClient(animalTypeId, clientId).Where(v => string.Equals(v.Name, newBreedName, StringComparison.OrdinalIgnoreCase));
            if (existBreeds.Any())
            {
                return existBreeds.First();
            }
            Breed breed = new Breed() { Name = newBreedName, AnimalTypeId = animalTypeId, ClientId = clientId };
            // The id scan covers all breeds, not only this client's, so every locally created
            // breed gets a distinct negative id.
            var localBreeds = ReturnAllBreeds().Where(v => v.Id < 0);
            var id = -10;
            // Examples: with no negative ids stored, id stays -10 and the breed gets -11; with a
            // smallest id of -15 it gets -16; with only -3 stored, the clamp below raises it to
            // -10 and the breed gets -11.
            if (localBreeds.Any())
            {
                id = localBreeds.Min(v => v.Id);
            }
            if (id > -10)
            {
                id = -10;
            }
            breed.Id = id - 1;
            // The record is handed to breedSync without a context or a SaveChanges call here.
            breedSync.AddRecord(breed);

            return breed;
        }

        public IEnumerable<TestSubmissionFull> ReturnSubmissions(DbContext context)
        {
            var vals = testSubmissionFullSync.ReturnData(context);
            return vals.Select(v => v);
        }

        public TestSubmissionFull ReturnSubmission(DbContext context, Int32 id)
        {
            // The id is compared with LabId, so callers pass a lab id, and the first submission
            // with it is returned, or null.
            var vals = ReturnSubmissions(context).Where(v => v.LabId == id);
            if (vals.Any())
            {
                return vals.First();
            }

            return null;
        }

        public IEnumerable<TestSubmissionFull> ReturnSubmissions()
        {
            using (FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext())
            {
                return ReturnSubmissions(context);
            }
        }

        public TestSubmissionFull ReturnSubmission(Int32 id)
        {
            using (FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext())
            {
                return ReturnSubmission(context, id);
            }
        }

        public String ReturnSubmissionComment(Int32 labId)
        {
            // Returns null both when no submission has this lab id and when its TestComments is
            // null.
            TestSubmissionFull submission = this.ReturnSubmission(labId);
            if (submission == null)
            {
                return null;
            }

            return submission.TestComments;
        }

        public TestSubmissionView ReturnSubmissionView(Int32 id)
        {
            // Follows the same pattern as ReturnSampleView: scalar fields are copied, then each
            // reference is resolved to a name and left unset if the lookup finds nothing.
            TestSubmissionFull submission = this.ReturnSubmission(id);
            if (submission == null)
            {
                return null;
            }

            TestSubmissionView view = new TestSubmissionView()
            {
                DateReceived = submission.DateReceived,
                InvoicingDetails = submission.InvoicingDetails,
                LabId = submission.LabId,
                Priority = submission.Priority,
                TestComments = submission.TestComments
            };

            // AnimalTypeId, CompanyId, ProductId and ServiceTypeId are looked up directly; only
            // BreedId and StockClassId are nullable and checked first.
            AnimalType animalType = this.ReturnAnimalType(submission.AnimalTypeId);
            if (animalType != null)
            {
                view.AnimalTypeName = animalType.Name;
            }
            if (submission.BreedId != null)
            {
                Breed breed = this.ReturnBreed(submission.BreedId.Value);

                if (breed != null)
                {
                    view.BreedName = breed.Name;
                }
            }

            Company company = this.ReturnCompany(submission.CompanyId);
            if (company != null)
            {
                view.CompanyName = company.CompanyName;
            }

            Product product = this.ReturnProduct(submission.ProductId);
            if (product != null)
            {
                view.ProductName = product.Name;
            }

            // The property is found by the client id and property id together, not by the property
            // id alone.
            PropertyLookup property = this.ReturnClientProperty(submission.ClientId, submission.PropertyId);
            if (property != null)
            {
                view.PropertyName = property.PropertyName;
            }

            ServiceType serviceType = this.ReturnServiceType(submission.ServiceTypeId);
            if (serviceType != null)
            {
                view.ServiceTypeName = serviceType.Name;
            }

            if (submission.StockClassId != null)
            {
                StockClass stockClass = this.ReturnStockClass(submission.StockClassId.Value);

                if (stockClass != null)
                {
                    view.StockClassName = stockClass.Name;
                }
            }

            return view;
        }

        // helpers
        private StockClass ReturnStockClass(Int32 id)
        {
            // This and the lookups below share one shape: filter the full list by id, return the
            // first match or null.
            var vals = ReturnStockClasses().Where(v => v.Id == id);
            if (vals.Any())
            {
                return vals.First();
            }

            return null;
        }

        private ServiceType ReturnServiceType(Int32 id)
        {
            var vals = ReturnServiceTypes().Where(v => v.Id == id);
            if (vals.Any())
            {
                return vals.First();
            }

            return null;
        }

        public Product ReturnProduct(Int32 id)
        {
            // Searches the unfiltered product list, so unlike the three-argument ReturnProducts it
            // ignores client, company and animal type.
            var vals = ReturnProducts().Where(v => v.Id == id);
            if (vals.Any())
            {
                return vals.First();
            }

            return null;
        }

        public Company ReturnCompany(Int32 id)
        {
            var vals = ReturnCompanies().Where(v => v.CompanyId == id);
            if (vals.Any())
            {
                return vals.First();
            }

            return null;
        }


        private IEnumerable<AnimalType> ReturnAnimalTypes(DbContext context)
        {
            // The parameterless overload below opens and disposes its own context around this
            // call.
            var vals = animalTypeSync.ReturnData(context);
            return vals.Select(v => v);
        }

        private IEnumerable<AnimalType> ReturnAnimalTypes()
        {
            using (FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext())
            {
                return ReturnAnimalTypes(context).Select(v => v);
            }
        }

        public AnimalType ReturnAnimalType(Int32 id)
        {
            // Each call opens a new context through ReturnAnimalTypes() and reads the full list of
            // animal types.
            var vals = ReturnAnimalTypes().Where(v => v.Id == id);
            if (vals.Any())
            {
                return vals.First();
            }

            return null;
        }


        #endregion ReturnData

        #region Save And Get


        public ClientSync AddClient(ClientSync data)
        {
            // Validation records its findings on the object itself. When HasErrors is set, the
            // same object comes back with nothing saved.
            ClientSyncValidation.DoValidation(data);
            if (data.HasErrors)
            {
                return data;
            }
            // A negative id marks a client already created locally, so it is updated in place
            // rather than inserted again.
            if (data.Id < 0)
            {
                data = UpdateClient(data);
            }
            else
            {
                using (FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext())
                {
                    // Any id of zero or more, including a positive one, is replaced. Example: if
                    // stored clients include -12 and -20, the new client gets -21; if the only
                    // negative id is -4, the clamp gives -10 and the client gets -11.
                    var vals = ReturnAllClients().Where(v => v.Id < 0);
                    var id = -10;
                    if (vals.Any())
                    {
                        id = vals.Min(v => v.Id);
                    }
                    if (id > -10)
                    {
                        id = -10;
                    }
                    data.Id = id - 1;
                    // The record is added and saved through the same context so that the insert is
                    // written before the context is disposed.
                    clientSync.AddRecord(data, context);
                    context.SaveChanges();
                }
            }


            return data;
        }

        public ClientSync UpdateClient(ClientSync data)
        {
            using (FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext())
            {
                // The client is loaded from the context so that changes to it are tracked and
                // written by SaveChanges.
                var vals = context.Clients.Where(v => v.Id == data.Id);
                if (vals.Any())
                {
                    ClientSync value = vals.First();

                    // Clone is given the incoming data and the tracked entity. The tracked entity
                    // is then saved and returned in place of the argument. If no client has this
                    // id, the argument comes back unchanged and nothing is saved.
                    ChangeTrackingHelper.Clone(data, value);
                    context.SaveChanges();
                    data = value;
                }
            }


            return data;
        }

        #endregion
    }
}
