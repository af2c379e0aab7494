/*
 * Keeps the local lab data consistent when records change ids or finish syncing. The Update
 * methods move every entity that points at an old client, breed, paddock, drench, lab or sample id
 * over to the new id. They only change tracked entities in the context they are given, so the
 * caller must call SaveChanges. Sample image folders on disk are renamed to follow a new sample
 * id. Other methods remove synchronised samples and submissions that nothing refers to any more,
 * filter submissions by how complete their samples and photos are, and read or write the single
 * SyncStatus row.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync
{
    public partial class SharedSyncData
    {
        #region Update Ids and Lookups

        public void UpdateSubmissionClientId(int? originalClientId, int? newClientId, DbContext context)
        {
            // If either id is null there is nothing to remap, so the method returns without
            // changing anything. The other nullable Update methods below use the same guard.
            if (!originalClientId.HasValue || !newClientId.HasValue)
            {
                return;
            }
            foreach (
                var testSubmission in
                    ReturnSubmissions(context).Where(v => v.ClientId == originalClientId.Value).ToList())
            {
                testSubmission.ClientId = (int) newClientId;
            }
        }


        public void UpdateBreedClientId(int? originalClientId, int? newClientId, DbContext context)
        {
            if (!originalClientId.HasValue || !newClientId.HasValue)
            {
                return;
            }
            foreach (
                var breed in
                    ReturnBreeds(context).Where(v => v.ClientId == originalClientId).ToList())
            {
                breed.ClientId = newClientId;
            }
        }

        public void UpdateMobClientId(int? originalClientId, int? newClientId, DbContext context)
        {
            if (!originalClientId.HasValue || !newClientId.HasValue)
            {
                return;
            }
            foreach (var mob in ReturnMobs(context).Where(v => v.ClientId == originalClientId).ToList())
            {
                mob.ClientId = newClientId.Value;
            }
        }

        public void UpdateDrenchClientId(int? originalClientId, int? newClientId, DbContext context)
        {
            if (!originalClientId.HasValue || !newClientId.HasValue)
            {
                return;
            }
            foreach (var drench in ReturnDrenches(context).Where(v => v.ClientId == originalClientId).ToList())
            {
                drench.ClientId = newClientId.Value;
            }
        }

        public void UpdateIndividualClientId(int? originalClientId, int? newClientId, DbContext context)
        {
            if (!originalClientId.HasValue || !newClientId.HasValue)
            {
                return;
            }
            foreach (var individual in ReturnIndividuals(context).Where(v => v.ClientId == originalClientId).ToList())
            {
                individual.ClientId = newClientId.Value;
            }
        }

        public void UpdatePaddockClientId(int? originalClientId, int? newClientId, DbContext context)
        {
            if (!originalClientId.HasValue || !newClientId.HasValue)
            {
                return;
            }
            foreach (var paddock in ReturnPaddocks(context).Where(v => v.ClientId == originalClientId).ToList())
            {
                paddock.ClientId = newClientId.Value;
            }
        }

        public void UpdateClientCompanyClientId(int? originalClientId, int? newClientId, DbContext context)
        {
            if (!originalClientId.HasValue || !newClientId.HasValue)
            {
                return;
            }
            foreach (var clientCompany in ReturnClientCompanies(context).Where(v => v.ClientId == originalClientId).ToList())
            {
                clientCompany.ClientId = newClientId.Value;
            }
        }

        public void UpdateClientCompanyRepClientId(int? originalClientId, int? newClientId, DbContext context)
        {
            if (!originalClientId.HasValue || !newClientId.HasValue)
            {
                return;
            }
            foreach (var clientCompanyRep in ReturnClientCompanyRepresentatives(context).Where(v => v.ClientId == originalClientId).ToList())
            {
                clientCompanyRep.ClientId = newClientId.Value;
            }
        }

        public void UpdateSubmissionBreedId(int? originalBreedId, int? newBreedId, DbContext context)
        {
            if (!originalBreedId.HasValue || !newBreedId.HasValue)
            {
                return;
            }
            foreach (
                var testSubmission in
                    ReturnSubmissions(context).Where(v => v.BreedId == originalBreedId.Value).ToList())
            {
                testSubmission.BreedId = newBreedId;
            }
        }

        public void UpdateSamplePaddockId(int? originalPaddockId, int? newPaddockId, DbContext context)
        {
            if (!originalPaddockId.HasValue || !newPaddockId.HasValue)
            {
                return;
            }
            foreach (var sample in ReturnSamples(context).Where(v => v.PaddockId == originalPaddockId.Value).ToList())
            {
                sample.PaddockId = newPaddockId;
            }
        }

        public void UpdateSampleDrenchId(int? originalDrenchId, int? newDrenchId, DbContext context)
        {
            if (!originalDrenchId.HasValue || !newDrenchId.HasValue)
            {
                return;
            }
            foreach (var sample in ReturnSamples(context).Where(v => v.DrenchId == originalDrenchId.Value).ToList())
            {
                sample.DrenchId = newDrenchId;
            }
        }

        /// <summary>
        /// Lab and sample ids here are not nullable, so there is no guard. When the original id
        /// matches nothing, the loop simply does nothing.
        /// </summary>
        public void UpdateSampleLabId(int originalLabId, int newLabId, DbContext context)
        {
            foreach (var sample in ReturnSamples(context).Where(v => v.LabId == originalLabId).ToList())
            {
                sample.LabId = newLabId;
            }
        }

        public void UpdateCapturedDataSampleId(int originalSampleId, int newSampleId, DbContext context)
        {
            foreach (var data in ReturnCapturedData(context).Where(v => v.SampleId == originalSampleId).ToList())
            {
                data.SampleId = newSampleId;
            }
        }

        public void UpdateCaptureLogSampleId(int originalSampleId, int newSampleId, DbContext context)
        {
            foreach (var data in ReturnCaptureLog(context).Where(v => v.SampleId == originalSampleId).ToList())
            {
                data.SampleId = newSampleId;
            }
            
        }

        public void UpdateCapturedImagesSampleId(int originalSampleId, int newSampleId)
        {
            // Images live under the roaming application data folder, in a Meldatro\Images
            // subfolder. If that folder does not exist, no sample has any images to rename.
            var rootPath = string.Format(@"{0}\Meldatro\Images", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            if (!Directory.Exists(rootPath))
            {
                return;
            }
            var directories = Directory.EnumerateDirectories(rootPath,
                string.Format(@"A{0}-SampleId-{1}", WebFactory.AgentId, originalSampleId.ToString()));
            if (directories.Any())
            {
                var dir = directories.First();
                // Each capture subfolder carries the sample id in its own name, followed by an
                // underscore and a suffix that is kept as it is.
                var subDirs = Directory.EnumerateDirectories(dir,
                    string.Format(@"Sample_A{0}-SampleId-{1}_*", WebFactory.AgentId, originalSampleId.ToString()));
                foreach (var subDir in subDirs)
                {
                    // This rebuilds the full path. Only the subfolder's own name gets the new id,
                    // because the parent folder has not been renamed yet. For example, with agent
                    // 7 and sample 5 becoming 42, ...\A7-SampleId-5\Sample_A7-SampleId-5_x becomes
                    // ...\A7-SampleId-5\Sample_A7-SampleId-42_x.
                    var newDir = subDir.Replace(
                            string.Format(@"{0}\A{1}-SampleId-{2}\Sample_A{1}-SampleId-{2}_", rootPath,
                                WebFactory.AgentId, originalSampleId.ToString()),
                            string.Format(@"{0}\A{1}-SampleId-{2}\Sample_A{1}-SampleId-{3}_", rootPath,
                                WebFactory.AgentId, originalSampleId.ToString(), newSampleId.ToString()));
                    Directory.Move(subDir, newDir);
                }
                // The parent is renamed last. Renaming it first would make every enumerated
                // subfolder path point at a folder that no longer exists. In the example,
                // A7-SampleId-5 becomes A7-SampleId-42.
                var newDirectory =
                       dir.Replace(
                           string.Format(@"{0}\A{1}-SampleId-{2}", rootPath, WebFactory.AgentId, originalSampleId.ToString()),
                           string.Format(@"{0}\A{1}-SampleId-{2}", rootPath, WebFactory.AgentId, newSampleId.ToString()));
                Directory.Move(dir, newDirectory);                
            }
        }

        private void CleanupSynchronisedData()
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                // This query is deferred. It runs in the second loop below, after the sample
                // removals have been saved.
                var numericSubmissions = ReturnSubmissions(context).Where(v => v.LabId > 0);

                // Only samples with a positive SampleId are considered. A sample is kept while any
                // MeldatroData row still refers to it.
                foreach (var sample in ReturnSamples(context).Where(v => v.SampleId > 0).ToList())
                {
                    if (!context.MeldatroData.Where(v => v.SampleId == sample.SampleId).Any())
                    {
                        sampleFullSync.RemoveRecord(sample, context);
                    }
                }
                // Saving here matters because the submission check below queries context.Samples
                // against the database. Removed samples that were not yet saved would still count
                // there and keep their submissions alive.
                context.SaveChanges();

                // A submission with a positive LabId is removed once no sample shares its LabId.
                // Submissions with a LabId of zero or less are never touched here.
                foreach (var submission in numericSubmissions.ToList())
                {
                    if (!context.Samples.Where(v => v.LabId == submission.LabId).Any())
                    {                        
                        testSubmissionFullSync.RemoveRecord(submission, context);
                    }
                }
                context.SaveChanges();
            }
        }

        public IEnumerable<TestSubmissionFull> ReturnTestSubmissionsRequiringPhotosOrSamples()
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                // labIdsNotComplete stays a query and is folded into the outer filter. Any LabId
                // with at least one sample still missing photos counts as not complete.
                var labIdsNotComplete = ReturnSamples(context).Where(s => !s.AllPhotosAdded).Select(s => s.LabId);
                // A submission is returned only when its LabId is zero or less and it either has
                // no samples or has a sample with photos still to add. ToList runs the query
                // before the context is disposed.
                return
                    ReturnSubmissions(context)
                        .Where(
                            ts =>
                                (!ReturnSamplesForSubmission(context, ts.LabId).Any() ||
                                 labIdsNotComplete.Contains(ts.LabId)) && ts.LabId <= 0).ToList();
            }
        }

        public IEnumerable<AnimalType> ClientAnimalTypes(int clientId)
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                // Companies without a ServiceTypeId add nothing. A client with no companies gets
                // an empty result.
                var clientCompanies = ReturnClientCompanies(context).Where(s => s.ClientId == clientId);
                var builder = new List<AnimalType>();
                foreach (var company in clientCompanies)
                {
                    if (company.ServiceTypeId.HasValue)
                    {
                        builder.AddRange(ReturnAnimalTypeByServiceTypeCompany(company.ServiceTypeId.Value));
                    }
                }

                // Types are taken from every company, so the same type can appear more than once.
                // Grouping by Id keeps the first of each. For example, companies giving types
                // {1,2} and {2,3} result in 1, 2 and 3. The grouping runs over the in-memory list,
                // so disposing the context does not affect it.
                return from b in builder.GroupBy(v => v.Id) 
                       select b.ToList().First();

            }
        }

        public IEnumerable<AnimalTypeLookup> ClientAnimalTypeLookups(int clientId)
        {
            // This projects each distinct animal type into a lookup that carries its Id, KeyId and
            // Name.
            return ClientAnimalTypes(clientId).Select(
                   v => new AnimalTypeLookup { AnimalTypeId = v.Id, KeyId = v.KeyId, AnimalName = v.Name });
        }


        public IEnumerable<TestSubmissionFull> ReturnTestSubmissionsComplete()
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                var labIdsNotComplete = ReturnSamples(context).Where(s => !s.AllPhotosAdded).Select(s => s.LabId);
                // This is the complement of the photo check above, but with no LabId filter. A
                // submission counts as complete when it has at least one sample and none of its
                // LabId's samples is missing photos.
                return
                    ReturnSubmissions(context)
                        .Where(
                            ts =>
                                ReturnSamplesForSubmission(context, ts.LabId).Any() &&
                                !labIdsNotComplete.Contains(ts.LabId)).ToList();
            }
        }

        public IEnumerable<SampleFull> ReturnSamplesRequiringPhotos()
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                return ReturnSamples(context).Where(s => !s.AllPhotosAdded);
            }
        }


        /// <summary>
        /// This overload owns its context and saves the removals. The overload below only marks
        /// them on the context it is given.
        /// </summary>
        public void DeleteSampleCapturedData(int sampleId)
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                DeleteSampleCapturedData(context, sampleId);
                context.SaveChanges();
            }
        }

        public void DeleteSampleCapturedData(FecpakG2LabLiteDataSyncContext context, int sampleId)
        {
            // Each captured data row for the sample is removed together with its images.
            foreach (var data in context.MeldatroData.Where(v => v.SampleId == sampleId).ToList())
            {
                // The focus-stacked image is removed separately from the Images collection, and
                // only when one is set.
                if (data.FocusStackedImage != null)
                {
                    context.MeldatroImages.Remove(data.FocusStackedImage);
                }
                // Images is copied with ToList before images are removed, so the loop does not
                // enumerate a collection that the removals may change.
                foreach (var image in data.Images.ToList())
                {
                    context.MeldatroImages.Remove(image);
                }
                context.MeldatroData.Remove(data);
            }
            // Once the captured data is gone, the sample's photo flag is reset through
            // ClearSampleAllPhotosAdded on the same context. That change is saved together with
            // the removals.
            ClearSampleAllPhotosAdded(context, sampleId);
        }
        #endregion

        #region Sync History
        private void RecordSync(bool fullSync)
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                context.SyncStatuses.Select(v => v);
                // Only one SyncStatus row is used, and it is created on the first call if missing.
                // A call that is not a full sync still creates and saves that row but leaves
                // LastSync unchanged.
                var status = ReturnSync(context);
                if (status == null)
                {
                    status = new SyncStatus();
                    context.SyncStatuses.Add(status);
                }
                if (fullSync)
                {
                    status.LastSync = DateTime.Now;
                }

                context.SaveChanges();
            }
        }


        private SyncStatus ReturnSync(FecpakG2LabLiteDataSyncContext context)
        {
            // When several rows exist, the first one returned is treated as the sync status. With
            // no rows, the result is null.
            var returnable = context.SyncStatuses.Select(v => v);
            if (returnable.Any())
            {
                return returnable.First(); 
            }
            return null;
        }

        public SyncStatus ReturnSync()
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                return ReturnSync(context);
            }
        }

        /// <summary>
        /// A sync is required only while no SyncStatus row exists. Once RecordSync has run, even
        /// without a full sync, this returns false whatever LastSync holds.
        /// </summary>
        public bool SyncRequired()
        {
            var required = true;
            if (ReturnSync() != null)
            {
                required = false;
            }
            return required;
        }
        #endregion
    }
}
