/*
 * Coordinates the client side of a two-way data sync and acts as the local data-access layer for
 * lookups, test submissions, captured data, logs, credentials and proxy settings. A single lazily
 * created instance owns one ISyncClass object per entity set. Reads go through their ReturnData
 * methods, and new local records get a negative id, derived from the smallest existing id, before
 * AddRecord stores them. RunSync runs on a background Task: it uploads local changes in a fixed
 * order, downloads only the lookup sets whose checksums the server reports as changed, removes
 * temporary submissions without captured data, and records the sync. Progress and status text from
 * this class and from the sync objects reach callers through the MessageRaised and SubStep events,
 * and several update methods only change entities in a context the caller supplies and must save.
 */
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Sync.Interface;
using FecpakG2DataSync.Sync.SyncClasses;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FecpakG2DataSync.Helpers;
using ValvaRex.Helpers;
using ObvoTia.Helpers;

namespace FecpakG2DataSync.Sync
{
    public class ClientSyncData
    {
        /// <summary>
        /// Backing field for the single instance; it stays null until Instance is first read.
        /// </summary>
        private static ClientSyncData _instance;

        public static ClientSyncData Instance
        {
            get
            {
                // The instance is built on first access; the private constructor makes this getter
                // the only way to obtain one.
                if(_instance == null)
                {
                    _instance = new ClientSyncData();
                }
                return _instance;
            }
        }

        /// <summary>
        /// One sync object per entity set. Each serves local reads (ReturnData), local inserts
        /// (AddRecord) and, during a sync, UploadData, DownloadData or GenerateChecksum.
        /// </summary>
        private readonly ISyncClass<AnimalTypeLookup> animalTypeSync = new SyncAnimalTypeLookup();
        private readonly ISyncClass<DrenchLookup> drenchSync = new SyncDrenchLookup();
        private readonly ISyncClass<PropertyLookup> propertySync = new SyncPropertyLookup();
        private readonly ISyncClass<TestSubmissionSync> testSubmissionSync = new SyncTestSubmission();
        private readonly ISyncClass<BreedLookup> breedSync = new SyncBreedLookup();
        private readonly ISyncClass<StockClassLookup> stockClassSync = new SyncStockClassLookup();
        private readonly ISyncClass<LabelLookup> labelSync = new SyncLabelLookup();
        private readonly ISyncClass<MobLookup> mobSync = new SyncMobLookup();
        private readonly ISyncClass<IndividualLookup> individualSync = new SyncIndividualLookup();
        private readonly ISyncClass<ClientIcdParameter> clientIcdParametersSync = new SyncClientIcdParameters();
        /// <summary>
        /// Holds the captured MeldatroData records, which test submissions are linked to through
        /// SampleId.
        /// </summary>
        private readonly ISyncClass<MeldatroData> menxisDataSync = new SyncMeldatroData();
        private readonly ISyncClass<MeldatroLog> meldatroLogSync = new SyncMeldatroLog();
        private readonly ISyncClass<MicroIRecord> microIRecordSync = new SyncMicroIRecord();
        private readonly ISyncClass<ErrorLogSync> errorLogSync = new SyncErrorLog();
        private readonly ISyncClass<PaddockLookup> paddockSync = new SyncPaddockLookup();
        private readonly ISyncClass<StockConditionLookup> stockConditionSync = new SyncStockConditionLookup();
        private readonly ISyncClass<ClientAuth> clientAuthSync = new SyncClientAuth();
        private readonly ISyncClass<InternetProxySetting> internetProxySync = new SyncInternetProxy();
        private readonly ISyncClass<ClientMicroIOverrideParameter> clientMicroIOverrideParameterSync = new SyncClientMicroIOverrideParameters();

        #region Message Raised
        /// <summary>
        /// Handlers are attached once, when the single instance is built, so every forwarded event
        /// reaches whoever is subscribed to this class's events at the moment it fires.
        /// </summary>
        private ClientSyncData()
        {
            animalTypeSync.MessageRaised += sync_MessageRaised;
            drenchSync.MessageRaised += sync_MessageRaised;
            propertySync.MessageRaised += sync_MessageRaised;
            testSubmissionSync.MessageRaised += sync_MessageRaised;
            breedSync.MessageRaised += sync_MessageRaised;
            stockClassSync.MessageRaised += sync_MessageRaised;
            labelSync.MessageRaised += sync_MessageRaised;
            mobSync.MessageRaised += sync_MessageRaised;
            individualSync.MessageRaised += sync_MessageRaised;
            clientIcdParametersSync.MessageRaised += sync_MessageRaised;
            menxisDataSync.MessageRaised += sync_MessageRaised;
            microIRecordSync.MessageRaised += sync_MessageRaised;
            errorLogSync.MessageRaised += sync_MessageRaised;
            paddockSync.MessageRaised += sync_MessageRaised;
            clientAuthSync.MessageRaised += sync_MessageRaised;
            clientMicroIOverrideParameterSync.MessageRaised += sync_MessageRaised;


            // SubStep carries finer-grained progress from inside a sync object's own work,
            // separate from the overall step count raised by this class.
            animalTypeSync.SubStep += sync_SubStep;
            drenchSync.SubStep += sync_SubStep;
            propertySync.SubStep += sync_SubStep;
            testSubmissionSync.SubStep += sync_SubStep;
            breedSync.SubStep += sync_SubStep;
            stockClassSync.SubStep += sync_SubStep;
            labelSync.SubStep += sync_SubStep;
            mobSync.SubStep += sync_SubStep;
            individualSync.SubStep += sync_SubStep;
            clientIcdParametersSync.SubStep += sync_SubStep;
            menxisDataSync.SubStep += sync_SubStep;
            microIRecordSync.SubStep += sync_SubStep;
            errorLogSync.SubStep += sync_SubStep;
            clientAuthSync.SubStep += sync_SubStep;
        }

        /// <summary>
        /// Re-raises with the sync object as sender, so listeners can tell these messages apart
        /// from this class's own, which use a null sender.
        /// </summary>
        private void sync_MessageRaised(object sender, Helpers.MessageEventArgs e)
        {
            if (MessageRaised != null)
            {
                MessageRaised(sender, e);
            }
        }

        public event EventHandler<Helpers.MessageEventArgs> MessageRaised;

        /// <summary>
        /// Forwards sub-step progress unchanged, keeping the original sender.
        /// </summary>
        private void sync_SubStep(object sender, Helpers.MessageEventArgs e)
        {
            if(SubStep != null)
            {
                SubStep(sender, e);
            }
        }

        public event EventHandler<Helpers.MessageEventArgs> SubStep;
        #endregion
        
        #region Update during submission creation
        /// <summary>
        /// Moves captured data from one sample id to another. The entities belong to the caller's
        /// context, so nothing is persisted until the caller calls SaveChanges on it.
        /// </summary>
        public void UpdateCapturedDataSampleId(int originalSampleId, int newSampleId, DbContext context)
        {
            // ToList takes a snapshot of the matches before any SampleId is changed.
            foreach (var capture in menxisDataSync.ReturnData(context).Where(v => v.SampleId == originalSampleId).ToList())
            {
                capture.SampleId = newSampleId;
            }
        }

        /// <summary>
        /// Repoints every test submission that used originalDrenchId; the changes stay in the
        /// caller's context until it is saved.
        /// </summary>
        public void UpdateSubmissionDrenchId(int originalDrenchId, int newDrenchId, DbContext context)
        {
            foreach (var ts in testSubmissionSync.ReturnData(context).Where(v => v.DrenchID == originalDrenchId).ToList())
            {
                ts.DrenchID = newDrenchId;
            }
        }

        /// <summary>
        /// Deletes a submission and all captured data for it in a single SaveChanges, so either all
        /// rows go or none do. Does nothing when no submission has that sample id.
        /// </summary>
        public void DeleteSubmission(int sampleId)
        {
            using (var context = Helper.CreateContext())
            {
                var ts = ReturnTestSubmission(context, sampleId);

                if (ts == null)
                {
                    return;
                }

                // Captures are matched on the submission's SubmissionSampleId.
                var capturedData = menxisDataSync.ReturnData(context).Where(v => v.SampleId == ts.SubmissionSampleId).ToList();

                foreach (var capture in capturedData)
                {
                    // The dependent status and image rows are queued for removal before the
                    // capture itself, all within the same unit of work.
                    context.MeldatroStatuses.Remove(capture.Status);

                    if (capture.FocusStackedImage != null)
                    {
                        context.MeldatroImages.Remove(capture.FocusStackedImage);
                    }

                    // ToList copies the collection first, because removing an entity can alter the
                    // navigation collection being iterated.
                    foreach (var image in capture.Images.ToList())
                    {
                        context.MeldatroImages.Remove(image);
                    }

                    context.MeldatroData.Remove(capture);
                }

                // The submission is removed last, after everything that references it by sample id
                // has been queued for removal.
                testSubmissionSync.RemoveRecord(ts, context);

                context.SaveChanges();
            }
        }

        /// <summary>
        /// With nullable ids, a null originalBreedId matches submissions that have no breed. For
        /// example, (null, 5) gives every breed-less submission a BreedID of 5.
        /// </summary>
        public void UpdateSubmissionBreedId(int? originalBreedId, int? newBreedId, DbContext context)
        {
            foreach (var ts in testSubmissionSync.ReturnData(context).Where(v => v.BreedID == originalBreedId).ToList())
            {
                ts.BreedID = newBreedId;
            }
        }

        /// <summary>
        /// Uses the same nullable matching as the breed update: a null originalIndividualId selects
        /// submissions with no individual.
        /// </summary>
        public void UpdateSubmissionIndividualId(int? originalIndividualId, int? newIndividualId, DbContext context)
        {
            foreach (var ts in testSubmissionSync.ReturnData(context).Where(v => v.IndividualID == originalIndividualId).ToList())
            {
                ts.IndividualID = newIndividualId;
            }
        }
        /// <summary>
        /// Uses the same nullable matching: a null originalMobId selects submissions with no mob,
        /// and a null newMobId clears the mob.
        /// </summary>
        public void UpdateSubmissionMobId(int? originalMobId, int? newMobId, DbContext context)
        {
            foreach (var ts in testSubmissionSync.ReturnData(context).Where(v => v.MobID == originalMobId).ToList())
            {
                ts.MobID = newMobId;
            }
        }

        /// <summary>
        /// Unlike the other submission updates, this one does nothing when either id is null.
        /// Submissions without a paddock are therefore never reassigned, and no paddock is ever
        /// cleared here.
        /// </summary>
        public void UpdateSubmissionPaddockId(int? originalPaddockId, int? newPaddockId, DbContext context)
        {
            if (originalPaddockId == null || newPaddockId == null)
            {
                return;
            }

            foreach (var ts in testSubmissionSync.ReturnData(context).Where(v => v.PaddockID == originalPaddockId).ToList())
            {
                ts.PaddockID = newPaddockId;
            }
        }

        /// <summary>
        /// A null original mob returns early. Only individuals whose mob is set to originalMobId
        /// are moved, so individuals with no mob stay unassigned. newMobId may be null, which
        /// clears the mob.
        /// </summary>
        public void UpdateIndividualMobId(int? originalMobId, int? newMobId, DbContext context)
        {
            if (originalMobId == null)
            {
                return;
            }

            // Reads through the caller's context so the changed individuals are saved together
            // with the caller's other work.
            var individuals = ReturnIndividualsByDefinedMob(originalMobId.Value, context);

            foreach (var individual in individuals)
            {
                individual.MobId = newMobId;
            }
        }
        #endregion

        #region Add new
        /// <summary>
        /// Gives the new drench a local negative id one below the smallest existing id, and never
        /// above -11. No drenches gives -11; ids {4, 7} give a minimum of 4, clamped to -10, so
        /// -11; ids {3, -12} give -13.
        /// </summary>
        public void AddDrench(DrenchLookup newDrench)
        {
            var existingIds = from v in ReturnDrenches()
                              select v;
            var negativeId = -10;
            if (existingIds.Any())
            {
                negativeId = (from v in existingIds
                              select v.DrenchId).Min();
            }
            // The clamp keeps generated ids at -11 or below. That keeps them clear of -1, which
            // ValidateTestSubmission treats as a request to add a new name, and of any
            // non-negative id.
            if (negativeId > -10)
            {
                negativeId = -10;
            }

            newDrench.DrenchId = negativeId - 1;

            drenchSync.AddRecord(newDrench);
        }

        /// <summary>
        /// Uses the same negative-id scheme as AddDrench; mobs with a null MobId are left out of
        /// the minimum.
        /// </summary>
        public void AddMob(MobLookup newMob)
        {
            var existingIds = from v in ReturnMobs()
                              select v;
            var negativeId = -10;
            if (existingIds.Any())
            {
                negativeId = (from v in existingIds.Where(v => v.MobId != null)
                              select v.MobId.Value).Min();
            }
            if (negativeId > -10)
            {
                negativeId = -10;
            }

            newMob.MobId = negativeId - 1;

            mobSync.AddRecord(newMob);
        }

        /// <summary>
        /// Uses the same negative-id scheme as AddDrench, ignoring individuals whose IndividualId
        /// is null.
        /// </summary>
        public void AddIndividual(IndividualLookup newIndividual)
        {
            var existingIds = from v in ReturnIndividuals()
                              select v;
            var negativeId = -10;
            if (existingIds.Any())
            {
                negativeId = (from v in existingIds.Where(v => v.IndividualId != null)
                              select v.IndividualId.Value).Min();
            }
            if (negativeId > -10)
            {
                negativeId = -10;
            }

            newIndividual.IndividualId = negativeId - 1;

            individualSync.AddRecord(newIndividual);
        }

        /// <summary>
        /// Uses the same negative-id scheme as AddDrench, ignoring breeds whose BreedId is null.
        /// </summary>
        public void AddBreed(BreedLookup newBreed)
        {
            var existingIds = from v in ReturnBreeds()
                              select v;
            var negativeId = -10;
            if (existingIds.Any())
            {
                negativeId = (from v in existingIds.Where(v => v.BreedId != null)
                              select v.BreedId.Value).Min();
            }
            if (negativeId > -10)
            {
                negativeId = -10;
            }

            newBreed.BreedId = negativeId - 1;

            breedSync.AddRecord(newBreed);
        }

        #endregion

        #region Sync
        /// <summary>
        /// Makes sure a SyncStatus row exists, creating the first one if needed. LastSync is
        /// stamped only for a full upload-and-download sync, so a download-only run leaves an
        /// existing time untouched and gives a new row no time.
        /// </summary>
        private void RecordSync(bool fullSync)
        {
            using (var context = Helper.CreateContext())
            {
                var sync = ReturnSync(context);

                if (sync == null)
                {
                    sync = new SyncStatus();
                    context.SyncStatuses.Add(sync);
                }

                if (fullSync)
                {
                    sync.LastSync = DateTime.Now;
                }

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Treats the first SyncStatus row as the single status record and returns null when none
        /// exists.
        /// </summary>
        private SyncStatus ReturnSync(FecpakG2DataSyncContext context)
        {
            var query = from v in context.SyncStatuses
                        select v;

            if (query.Any())
            {
                return query.First();
            }

            return null;
        }

        /// <summary>
        /// Opens its own context, so the returned entity is no longer tracked once the call
        /// returns.
        /// </summary>
        public SyncStatus ReturnSync()
        {
            using (var context = Helper.CreateContext())
            {
                return ReturnSync(context);
            }
        }

        /// <summary>
        /// Returns true only while no SyncStatus row exists. Either RunSync or RunDownloadSync
        /// creates that row when it finishes, so after one completed run of either, this returns
        /// false.
        /// </summary>
        public bool SyncRequired()
        {
            var oRet = true;
            if (ReturnSync() != null)
            {
                oRet = false;
            }
            return oRet;
        }

        /// <summary>
        /// Coordinator messages use a null sender, unlike those forwarded from sync objects.
        /// </summary>
        private void RaiseMessage(string message)
        {
            if (MessageRaised != null)
            {
                MessageRaised(null, new Helpers.MessageEventArgs(message));
            }
        }

        /// <summary>
        /// Reports overall progress as a step count; for example, (25, 3) means step 3 of 25.
        /// </summary>
        private void RaiseMessage(int numberOfSteps, int stepsComplete)
        {
            if (MessageRaised != null)
            {
                MessageRaised(null, new Helpers.MessageEventArgs(numberOfSteps, stepsComplete));
            }
        }

        /// <summary>
        /// Download-only variant: it fetches changed settings and removes orphaned temporary
        /// submissions without uploading anything. Returns the started Task, or null after raising
        /// a message when there is no internet connection, so callers must check for null.
        /// </summary>
        public Task RunDownloadSync()
        {
            if (ConnectionChecker.IsConnectedToInternet())
            {
                try
                {
                    // All network and database work runs on a background task, so event handlers
                    // raised from here run on that task's thread.
                    var task = Task.Factory.StartNew(() =>
                    {
                        // currentStep starts at 1 and is passed by reference, so each stage
                        // continues the same count; totalSteps is 15 here.
                        var totalSteps = DownloadStepCount;
                        var currentStep = 1;
                        RaiseMessage(totalSteps, currentStep);

                        RaiseMessage("Downloading Data");
                        DownloadData(ref currentStep, ref totalSteps);

                        RaiseMessage("Removing Temporary Data");
                        CleanupOrphanedData();

                        // Passing false creates the status row if needed but does not set
                        // LastSync.
                        RecordSync(false);
                        RaiseMessage("Settings Download Complete");
                    });
                    return task;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                var message = "Please connect to the internet to run the synchronization.";
                RaiseMessage(message);
            }
            return null;
        }

        /// <summary>
        /// Full sync: local changes are uploaded before any server data is downloaded. When offline
        /// it returns null like RunDownloadSync, and additionally shows a message box.
        /// </summary>
        public Task RunSync()
        {
            if (ConnectionChecker.IsConnectedToInternet())
            {
                try
                {
                    // Exceptions thrown by the sync steps are carried by the returned Task; the
                    // surrounding try only covers starting it.
                    var task = Task.Factory.StartNew(() =>
                    {
                        // 15 download steps plus 10 upload steps gives a total of 25.
                        var totalSteps = DownloadStepCount + UploadStepCount;
                        var currentStep = 1;
                        RaiseMessage(totalSteps, currentStep);

                        RaiseMessage("Uploading Data");
                        UploadChanges(ref currentStep, ref totalSteps);

                        RaiseMessage("Downloading Data");
                        DownloadData(ref currentStep, ref totalSteps);

                        RaiseMessage("Removing Temporary Data");
                        CleanupOrphanedData();

                        // Passing true stamps LastSync with the local time.
                        RecordSync(true);
                        RaiseMessage("Synchronization Complete");
                    });

                    return task;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                var message = "Please connect to the internet to run the synchronization.";
                RaiseMessage(message);
                ShowConnectMessage(message);
            }
            return null;
        }

        /// <summary>
        /// The WPF message box stays in its own method, so RunSync itself loads no WPF assembly
        /// until a message is shown.
        /// </summary>
        private static void ShowConnectMessage(string message)
        {
            MessageBox.Show(message, "Connect to the Internet");
        }

        /// <summary>
        /// Step budget added to the progress total for a full sync.
        /// </summary>
        private const int UploadStepCount = 10;

        /// <summary>
        /// Uploads in a fixed order: error logs and usage records first, then the lookups that test
        /// submissions refer to by id (breed, mob, individual, drench, paddock), then the
        /// submissions, then the capture log and captured data keyed by sample id. Every upload
        /// except the last advances the shared step count by one, nine increments in all.
        /// </summary>
        private void UploadChanges(ref int currentStep, ref int totalSteps)
        {
            errorLogSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            microIRecordSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            breedSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            mobSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            individualSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            drenchSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            paddockSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            testSubmissionSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            meldatroLogSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            // No progress increment follows this last upload; the next one comes from
            // DownloadData.
            menxisDataSync.UploadData();
        }

        /// <summary>
        /// Step budget added to the progress total for both sync kinds.
        /// </summary>
        private const int DownloadStepCount = 15;

        /// <summary>
        /// Asks the server which lookup sets differ from local data, then downloads only those, in
        /// a fixed order. Every set advances the step count whether or not it was downloaded, so
        /// progress moves by the same amount either way. Thirteen increments are raised directly in
        /// this method.
        /// </summary>
        private void DownloadData(ref int currentStep, ref int totalSteps)
        {
            RaiseMessage("Checking for Changes to Settings");
            // One round trip decides all of the conditional downloads below.
            var changes = CheckChanges();
            RaiseMessage(totalSteps, ++currentStep);

            if (changes.AnimalTypeRequired)
            {
                animalTypeSync.DownloadData();
            }
            RaiseMessage(totalSteps, ++currentStep);

            if (changes.PropertyRequired)
            {
                propertySync.DownloadData();
            }
            RaiseMessage(totalSteps, ++currentStep);

            if (changes.PaddockRequired)
            {
                paddockSync.DownloadData();
            }
            RaiseMessage(totalSteps, ++currentStep);

            if (changes.MobRequired)
            {
                mobSync.DownloadData();
            }
            RaiseMessage(totalSteps, ++currentStep);

            if (changes.BreedRequired)
            {
                breedSync.DownloadData();
            }
            RaiseMessage(totalSteps, ++currentStep);

            if (changes.DrenchRequired)
            {
                drenchSync.DownloadData();
            }
            RaiseMessage(totalSteps, ++currentStep);

            if (changes.IndividualRequired)
            {
                individualSync.DownloadData();
            }
            RaiseMessage(totalSteps, ++currentStep);

            if (changes.LabelRequired)
            {
                labelSync.DownloadData();
            }
            RaiseMessage(totalSteps, ++currentStep);

            if (changes.StockClassRequired)
            {
                stockClassSync.DownloadData();
            }
            RaiseMessage(totalSteps, ++currentStep);

            if (changes.ClientIcdParametersRequired)
            {
                clientIcdParametersSync.DownloadData();
            }
            RaiseMessage(totalSteps, ++currentStep);

            if (changes.StockConditionRequired)
            {
                stockConditionSync.DownloadData();
            }
            RaiseMessage(totalSteps, ++currentStep);

            // Receives both counters by reference, so it can advance currentStep or change
            // totalSteps for the rest of the run. The client override parameters that follow are
            // always downloaded, with no checksum check.
            SharedSyncData.Instance.DownloadMicroIParameters(ref currentStep, ref totalSteps);
            clientMicroIOverrideParameterSync.DownloadData();
            RaiseMessage(totalSteps, ++currentStep);
        }

        /// <summary>
        /// Deletes temporary submissions that have no captured data at all; a temporary submission
        /// with even one capture row is kept. The sample ids are read through the sync object first
        /// and then matched in a fresh context.
        /// </summary>
        private void CleanupOrphanedData()
        {
            var capturedData = (from v in ReturnCapturedData()
                                select v.SampleId).ToList();

            using (var context = Helper.CreateContext())
            {
                // capturedData is a local list, so Contains becomes a filter against those ids in
                // the query, and ToList snapshots the matches before any removal.
                foreach (var ts in context.TestSubmissions.Where(v => v.IsTemp && !capturedData.Contains(v.SubmissionSampleId)).ToList())
                {
                    context.TestSubmissions.Remove(ts);
                }

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Builds one checksum per downloadable lookup set from local data and sends them as JSON
        /// to the CheckChecksums endpoint. The reply is deserialized into the per-set Required
        /// flags that DownloadData checks.
        /// </summary>
        private DataChangesResult CheckChanges()
        {
            var hashes = new DataChanges
            {
                AnimalTypeChecksum = animalTypeSync.GenerateChecksum(),
                BreedChecksum = breedSync.GenerateChecksum(),
                ClientIcdParametersChecksum = clientIcdParametersSync.GenerateChecksum(),
                DrenchChecksum = drenchSync.GenerateChecksum(),
                IndividualChecksum = individualSync.GenerateChecksum(),
                LabelChecksum = labelSync.GenerateChecksum(),
                MobChecksum = mobSync.GenerateChecksum(),
                PaddockChecksum = paddockSync.GenerateChecksum(),
                PropertyChecksum = propertySync.GenerateChecksum(),
                StockClassChecksum = stockClassSync.GenerateChecksum(),
                StockConditionChecksum = stockConditionSync.GenerateChecksum(),
            };

            var client = WebFactory.ReturnWebClient();
            var result = client.UploadString(WebFactory.BuildUri("/api/ClientDataSync/CheckChecksums"), JsonConvert.SerializeObject(hashes));
            return JsonConvert.DeserializeObject<DataChangesResult>(result);
        }
        #endregion

        #region Return Methods

        #region AnimalType

        public IList<AnimalTypeLookup> ReturnAnimalTypes()
        {
            return animalTypeSync.ReturnData();
        }
        #endregion

        #region Breed

        public IList<BreedLookup> ReturnBreeds()
        {
            return breedSync.ReturnData();
        }

        /// <summary>
        /// Includes breeds with no animal type as well as those for animalTypeId, so unscoped
        /// breeds appear for every type.
        /// </summary>
        public IList<BreedLookup> ReturnBreedsByAnimalType(int animalTypeId)
        {
            return (from v in ReturnBreeds()
                    where (v.AnimalTypeId == null) || v.AnimalTypeId == animalTypeId
                    select v).ToList();
        }
        #endregion

        #region StockCondition

        public IList<StockConditionLookup> ReturnStockConditions()
        {
            return stockConditionSync.ReturnData();
        }
        #endregion

        #region StockClass

        public IList<StockClassLookup> ReturnStockClasses()
        {
            return stockClassSync.ReturnData();
        }

        /// <summary>
        /// Returns only exact matches, with no fallback for unscoped entries as
        /// ReturnBreedsByAnimalType has.
        /// </summary>
        public IList<StockClassLookup> ReturnStockClassesByAnimalType(int animalTypeId)
        {
            return (from v in ReturnStockClasses()
                    where v.AnimalTypeID == animalTypeId
                    select v).ToList();
        }

        #endregion

        #region Property

        public IList<PropertyLookup> ReturnProperties()
        {
            return propertySync.ReturnData();
        }
        #endregion

        #region Drench

        public IList<DrenchLookup> ReturnDrenches()
        {
            return drenchSync.ReturnData();
        }

        #endregion

        #region TestSubmission

        #region TestSubmission Completion

        /// <summary>
        /// Removes all captured data for a sample id, together with its status and image rows, but
        /// keeps the test submission itself; DeleteSubmission also removes the submission. A sample
        /// id with no captures just saves an unchanged context.
        /// </summary>
        public void CleanupSubmissionData(int sampleId)
        {
            using (var context = Helper.CreateContext())
            {
                var capturedData = (from v in context.MeldatroData
                                    where v.SampleId == sampleId
                                    select v).ToList();

                foreach (var capture in capturedData)
                {
                    context.Set<MeldatroStatus>().Remove(capture.Status);
                    
                    // The set is taken per capture; both removals below go into the same context
                    // and are written by the single SaveChanges.
                    var images = context.Set<MeldatroImage>();

                    if (capture.FocusStackedImage != null)
                    {
                        images.Remove(capture.FocusStackedImage);
                    }

                    foreach (var image in capture.Images.ToList())
                    {
                        images.Remove(image);
                    }

                    context.MeldatroData.Remove(capture);
                }

                context.SaveChanges();
            }
        }

        /// <summary>
        /// A submission counts as complete when exactly two capture records carry its sample id and
        /// it passes validation. For example, with capture sample ids [-11, -11, -12], submission
        /// -11 counts if it is valid, while -12 with one capture, or any id with three, does not.
        /// </summary>
        public int ReturnTestSubmissionsCompleteCount()
        {
            var capturedData = (from v in ReturnCapturedData()
                                select v.SampleId).ToList();

            // ValidateTestSubmission also writes error state onto each submission it checks.
            var captureComplete = ReturnTestSubmissions().Where(v => capturedData.Count(c => c == v.SubmissionSampleId) == 2 && ValidateTestSubmission(v));

            return captureComplete.Count();
        }

        /// <summary>
        /// Lists submissions that need attention: saved ones without exactly two captures,
        /// temporary ones that already have two, and saved ones that fail validation. Each entry
        /// carries the mob and individual names (blank when the id has no match) and the capture
        /// count.
        /// </summary>
        public IList<SampleStatus> ReturnTestSubmissionsRequiringPhotos()
        {
            var submissions = (from v in ReturnTestSubmissions()
                               select v);
            var mobs = ReturnMobs();
            var individuals = ReturnIndividuals();
            var returnList = new List<SampleStatus>();

            foreach (var ts in submissions)
            {
                // All captured data is read again for each submission in order to count the
                // captures with its sample id.
                var capCount = (from v in ReturnCapturedData()
                                where v.SampleId == ts.SubmissionSampleId
                                select v).Count();

                // Examples: a saved submission with one capture qualifies, a temporary one with
                // one capture does not, and a temporary one with two captures does.
                if ((!ts.IsTemp && capCount != 2) || (ts.IsTemp && capCount == 2) || (!ts.IsTemp && !ValidateTestSubmission(ts)))
                {
                    var compositeMobName = "";
                    var matchingMobs = (from v in mobs
                                        where v.MobId == ts.MobID
                                        select v.MobName);
                    if (matchingMobs.Any())
                    {
                        compositeMobName = matchingMobs.First();
                    }
                    var individualName = "";
                    var matchingIndividuals = (from v in individuals
                                               where v.IndividualId == ts.IndividualID
                                               select v.IndividualName);

                    if(matchingIndividuals.Any())
                    {
                        individualName = matchingIndividuals.First();
                    }

                    // HasErrors runs validation again, so it reflects the submission's current
                    // values.
                    returnList.Add(new SampleStatus
                    {
                        SampleID = ts.SubmissionSampleId,
                        Date_Recieved = ts.EnteredDate,
                        MobName = compositeMobName,
                        IndividualName = individualName,
                        CaptureCount = capCount,
                        IsTemp = ts.IsTemp,
                        HasErrors = !ValidateTestSubmission(ts)
                    });
                }
            }
            return returnList;
        }
        #endregion

        #region TestSubmission CRUD

        /// <summary>
        /// Reads through the caller's context, so the returned entities can be edited and saved
        /// there.
        /// </summary>
        public IList<TestSubmissionSync> ReturnTestSubmissions(DbContext context)
        {
            return testSubmissionSync.ReturnData(context);
        }

        /// <summary>
        /// The context is disposed before returning; the IList from ReturnData is already built by
        /// then.
        /// </summary>
        public IList<TestSubmissionSync> ReturnTestSubmissions()
        {
            using (var context = Helper.CreateContext())
            {
                var returnSubmissions = ReturnTestSubmissions(context);

                return returnSubmissions;
            }
        }

        /// <summary>
        /// Returns the first submission with that sample id, after running validation on it so its
        /// error state is current, or null when none matches.
        /// </summary>
        public TestSubmissionSync ReturnTestSubmission(DbContext context, int submissionSampleId)
        {
            var tss = ReturnTestSubmissions(context).Where(v => v.SubmissionSampleId == submissionSampleId);

            if (tss.Any())
            {
                var returnSubmission = tss.First();

                ValidateTestSubmission(returnSubmission);
                
                return returnSubmission;
            }

            return null;
        }

        /// <summary>
        /// Opens and disposes its own context around the lookup.
        /// </summary>
        public TestSubmissionSync ReturnTestSubmission(int submissionSampleId)
        {
            using (var context = Helper.CreateContext())
            {
                var returnTs = ReturnTestSubmission(context, submissionSampleId);

                return returnTs;
            }
        }

        #endregion

        #endregion

        #region Icd
        #region Labels

        public IList<LabelLookup> ReturnLabels()
        {
            return labelSync.ReturnData();
        }

        /// <summary>
        /// Returns only the labels whose AnimalTypeID equals the given id.
        /// </summary>
        public IList<LabelLookup> ReturnLabels(int animalTypeId)
        {
            return (from v in ReturnLabels()
                    where v.AnimalTypeID == animalTypeId
                    select v).ToList();
        }
        #endregion

        #region Parameters

        public IList<ClientIcdParameter> ReturnIcdParameters()
        {
            return clientIcdParametersSync.ReturnData();
        }

        /// <summary>
        /// Looks first for parameters for this animal type and camera kind, then for the default
        /// entry of the same camera kind with no animal type, and returns null when neither exists.
        /// For example, with entries (type 2, uEye) and (no type, uEye), a request for type 5 with
        /// uEye gets the default entry.
        /// </summary>
        public ClientIcdParameter ReturnIcdParameters(int animalTypeId, bool isUEyeCamera)
        {
            var matchingParameters = (from v in ReturnIcdParameters()
                                      where v.AnimalTypeId.HasValue
                                            && v.AnimalTypeId.Value == animalTypeId
                                            && v.uEyeParameters == isUEyeCamera
                                      select v);

            if (matchingParameters.Any())
            {
                return matchingParameters.First();
            }

            //try and find the parameters with no animal type, meaning its default
            var defaultParameters = (from v in ReturnIcdParameters()
                                     where !v.AnimalTypeId.HasValue
                                         && v.uEyeParameters == isUEyeCamera
                                     select v);

            if (defaultParameters.Any())
            {
                return defaultParameters.First();
            }

            return null;
        }

        /// <summary>
        /// Returns null when the submission doesn't exist; otherwise the parameters for its animal
        /// type.
        /// </summary>
        public ClientIcdParameter ReturnIcdParametersBySubmissionSampleId(int submissionSampleId, bool isUEyeCamera)
        {
            var ts = ReturnTestSubmission(submissionSampleId);

            if (ts == null)
            {
                return null;
            }

            return ReturnIcdParameters(ts.AnimalTypeID, isUEyeCamera);
        }
        #endregion

        #endregion

        #region Mob

        public IList<MobLookup> ReturnMobs()
        {
            return mobSync.ReturnData();
        }
        #endregion

        #region Individual

        public IList<IndividualLookup> ReturnIndividuals()
        {
            return individualSync.ReturnData();
        }

        public IList<IndividualLookup> ReturnIndividuals(DbContext context)
        {
            return individualSync.ReturnData(context);
        }

        /// <summary>
        /// Includes individuals with no mob as well as those in mobId.
        /// </summary>
        public IList<IndividualLookup> ReturnIndividualsByMob(int mobId)
        {
            return (from v in ReturnIndividuals()
                    where v.MobId == null || v.MobId.Value == mobId
                    select v).ToList();
        }

        /// <summary>
        /// Returns only individuals whose mob is set and equal to mobId, read through the caller's
        /// context.
        /// </summary>
        public IList<IndividualLookup> ReturnIndividualsByDefinedMob(int mobId, DbContext context)
        {
            return (from v in ReturnIndividuals(context)
                    where v.MobId != null && v.MobId.Value == mobId
                    select v).ToList();
        }

        #endregion

        #region TestSubmission

        /// <summary>
        /// Shared by the temporary and full add paths. It overwrites SubmissionSampleId with a new
        /// negative id, using the same scheme as AddDrench (a minimum of -15 gives -16, or -11 when
        /// none is below -10), and sets EnteredDate to the local time, then stores the record.
        /// </summary>
        private TestSubmissionSync AddTestSubmissionShared(TestSubmissionSync data)
        {
            var existingIds = from v in ReturnTestSubmissions()
                              select v;
            var negativeId = -10;
            if (existingIds.Any())
            {
                negativeId = (from v in existingIds
                              select v.SubmissionSampleId).Min();
            }
            if (negativeId > -10)
            {
                negativeId = -10;
            }

            data.SubmissionSampleId = negativeId - 1;
            data.EnteredDate = DateTime.Now;

            testSubmissionSync.AddRecord(data);

            return data;
        }

        /// <summary>
        /// Marks the submission temporary before storing it. No validation runs, so a temporary
        /// submission may be incomplete; CleanupOrphanedData later removes those that end up with
        /// no captured data.
        /// </summary>
        public TestSubmissionSync AddTempTestSubmission(TestSubmissionSync data)
        {
            data.IsTemp = true;

            AddTestSubmissionShared(data);

            return data;
        }

        /// <summary>
        /// Recomputes the error state for every checked field, adding or clearing one error per
        /// field, so calling it again after edits removes errors that no longer apply. Returns true
        /// when the record has no errors afterwards. An id of -1 means a new name was requested but
        /// not yet added.
        /// </summary>
        public static bool ValidateTestSubmission(TestSubmissionSync data)
        {
            if (data.MobID == null)
            {
                data.AddError(() => data.MobID, "A Composite/Mob Name is required");
            }
            else if (data.MobID == -1)
            {
                data.AddError(() => data.MobID, "Please add new Composite/Mob name");
            }
            else
            {
                data.RemoveError(() => data.MobID);
            }

            // The individual is checked only when the submission is for an individual; otherwise
            // any earlier error on it is cleared.
            if (data.IsIndividual)
            {
                if (data.IndividualID == null)
                {
                    data.AddError(() => data.IndividualID, "Please select or add an individual.");
                }
                else if (data.IndividualID != null && data.IndividualID.Value == -1)
                {
                    data.AddError(() => data.IndividualID, "Please add new Individual name");
                }
                else
                {
                    data.RemoveError(() => data.IndividualID);
                }
            }
            else
            {
                data.RemoveError(() => data.IndividualID);
            }

            // Breed and drench are optional: null is allowed, and only -1 is rejected.
            if (data.BreedID != null && data.BreedID.Value == -1)
            {
                data.AddError(() => data.BreedID, "Please add new Breed name");
            }
            else
            {
                data.RemoveError(() => data.BreedID);
            }

            if (data.DrenchID != null && data.DrenchID.Value == -1)
            {
                data.AddError(() => data.DrenchID, "Please add new Drench name");
            }
            else
            {
                data.RemoveError(() => data.DrenchID);
            }

            // Empty or whitespace comments are allowed. The limit applies to the raw length, so
            // 600 characters passes and 601 fails.
            if (!string.IsNullOrWhiteSpace(data.TestComments))
            {
                if (data.TestComments.Length > 600)
                {
                    data.AddError(() => data.TestComments, "The Comments field is limited to 600 characters");
                }
                else
                {
                    data.RemoveError(() => data.TestComments);
                }
            }
            else
            {
                data.RemoveError(() => data.TestComments);
            }

            // The paddock name follows the same rule with a 100-character limit: 100 passes and
            // 101 fails.
            if (!string.IsNullOrWhiteSpace(data.Paddock))
            {
                if (data.Paddock.Length > 100)
                {
                    data.AddError(() => data.Paddock, "The Paddock field is limited to 100 characters");
                }
                else
                {
                    data.RemoveError(() => data.Paddock);
                }
            }
            else
            {
                data.RemoveError(() => data.Paddock);
            }

            if (data.PaddockID != null && data.PaddockID.Value == -1)
            {
                data.AddError(() => data.PaddockID, "Please add new Paddock name");
            }
            else
            {
                data.RemoveError(() => data.PaddockID);
            }

            // Compared with the current local year, so a year of birth one above this year fails
            // and this year itself passes.
            if (data.YearOfBirth != null)
            {
                if (data.YearOfBirth.Value > DateTime.Now.Year)
                {
                    data.AddError(() => data.YearOfBirth, String.Format("Year cannot be greater than: {0}", DateTime.Now.Year));
                }
                else
                {
                    data.RemoveError(() => data.YearOfBirth);
                }
            }
            else
            {
                data.RemoveError(() => data.YearOfBirth);
            }

            // The collection date is required, as the mob is.
            if (data.DateSampleCollected == null)
            {
                data.AddError(() => data.DateSampleCollected, "Date Sample Collected is required");
            }
            else
            {
                data.RemoveError(() => data.DateSampleCollected);
            }

            return !data.HasErrors;
        }

        /// <summary>
        /// Does a full test submission add
        /// </summary>
        public TestSubmissionSync AddTestSubmission(TestSubmissionSync data)
        {
            // An invalid submission is returned with its errors recorded, and nothing is saved.
            ValidateTestSubmission(data);

            if (data.HasErrors)
            {
                return data;
            }

            // A full add makes the record permanent and marks it dirty.
            data.IsTemp = false;
            data.IsDirty = true;

            using (var context = Helper.CreateContext())
            {
                // An existing row with the same sample id is updated in place, so its id, and any
                // captured data keyed to it, stay the same.
                var matching = from v in context.TestSubmissions
                               where v.SubmissionSampleId == data.SubmissionSampleId
                               select v;

                if (matching.Any())
                {
                    var existingRecord = matching.First();

                    // Copies the incoming values onto the tracked row so SaveChanges writes them;
                    // the tracked row is then returned instead of the argument.
                    ChangeTrackingHelper.Clone(data, existingRecord);

                    context.SaveChanges();

                    data = existingRecord;
                }
                else
                {
                    // A new record gets a fresh negative sample id and entry date.
                    data = AddTestSubmissionShared(data);
                }
            }

            //if there's a mob or individual, then save the last captured data to these
            if (data.MobID.HasValue || data.IndividualID.HasValue)
            {
                // A second context applies the remembered values after the submission itself has
                // been saved.
                using (var context = Helper.CreateContext())
                {
                    if (data.MobID.HasValue)
                    {
                        var matchingMob = from v in context.Mobs
                                          where v.MobId == data.MobID
                                          select v;

                        if (matchingMob.Any())
                        {
                            var mob = matchingMob.First();
                            // The mob remembers the treatment date, drench, stock class and breed
                            // from this submission.
                            mob.LastTreated = data.Last_Treated;
                            mob.LastDrenchID = data.DrenchID;
                            mob.LastStockClassId = data.StockClassID;
                            mob.LastBreedId = data.BreedID;
                        }
                    }

                    if (data.IndividualID.HasValue)
                    {
                        var matchingIndividual = from v in context.Individuals
                                                 where v.IndividualId == data.IndividualID
                                                 select v;

                        if (matchingIndividual.Any())
                        {
                            var ind = matchingIndividual.First();
                            // Only the year of birth is remembered for an individual.
                            ind.LastYearOfBirth = data.YearOfBirth;
                        }
                    }

                    // Saves whether or not a matching mob or individual was found; with no
                    // matches, nothing changes.
                    context.SaveChanges();
                }
            }

            return data;
        }
        #endregion

        #region MeldatroData

        public IList<MeldatroData> ReturnCapturedData()
        {
            return menxisDataSync.ReturnData();
        }

        /// <summary>
        /// Uses the same negative-id scheme as AddDrench, applied to the Id of captured data.
        /// </summary>
        public void AddCapturedData(MeldatroData data)
        {
            var existingIds = from v in ReturnCapturedData()
                              select v;
            var negativeId = -10;
            if (existingIds.Any())
            {
                negativeId = (from v in existingIds
                              select v.Id).Min();
            }
            if (negativeId > -10)
            {
                negativeId = -10;
            }

            data.Id = negativeId - 1;

            menxisDataSync.AddRecord(data);
        }
        #endregion

        #region MeldatroLog

        public IList<MeldatroLog> ReturnCaptureLog()
        {
            return meldatroLogSync.ReturnData();
        }

        /// <summary>
        /// Returns the first log entry for the sample id, or null when there is none.
        /// </summary>
        public MeldatroLog ReturnCaptureLogBySampleId(int sampleId)
        {
            var matches = (from v in ReturnCaptureLog()
                           where v.SampleId == sampleId
                           select v);

            if (matches.Any())
            {
                return matches.First();
            }

            return null;
        }

        /// <summary>
        /// Uses the same negative-id scheme as AddDrench, applied to log Ids.
        /// </summary>
        public void AddCaptureLog(MeldatroLog data)
        {
            var existingIds = from v in ReturnCaptureLog()
                              select v;
            var negativeId = -10;
            if (existingIds.Any())
            {
                negativeId = (from v in existingIds
                              select v.Id).Min();
            }
            if (negativeId > -10)
            {
                negativeId = -10;
            }

            data.Id = negativeId - 1;

            meldatroLogSync.AddRecord(data);
        }
        #endregion

        #region ClientAuth

        /// <summary>
        /// Stores or updates credentials. It hashes the password, returns null without storing when
        /// hashing yields null, and upper-cases the username so that ReturnClientAuth(username,
        /// password), which upper-cases its input too, finds it regardless of case.
        /// </summary>
        public ClientAuth StoreClientAuth(string password, ClientAuth info)
        {
            var passAuth = PasswordHelper.HashPassword(password);

            if (passAuth == null)
            {
                return null;
            }

            info.Username = info.Username.ToUpper();
            info.PassAuth = passAuth;

            return StoreClientAuth(info);
        }

        /// <summary>
        /// Keyed on ClientID within an auth context. An existing entry gets the incoming values
        /// copied onto it and saved; otherwise the record is added through the sync object. Returns
        /// the argument in both cases.
        /// </summary>
        private ClientAuth StoreClientAuth(ClientAuth info)
        {
            using (var context = AuthHelper.CreateContext())
            {
                var existingAuth = ReturnClientAuth(info.ClientID, context);
                if (existingAuth != null)
                {
                    ChangeTrackingHelper.Clone(info, existingAuth);
                    context.SaveChanges();
                }
                else
                {
                    clientAuthSync.AddRecord(info);
                }
            }

            return info;
        }
        /// <summary>
        /// Returns only entries whose RememberMe is set and true; a null RememberMe counts as not
        /// remembered.
        /// </summary>
        public List<ClientAuth> ReturnRememberedClientAuth()
        {
            var matchingRemembered = from v in clientAuthSync.ReturnData()
                                     where v.RememberMe.HasValue && v.RememberMe.Value
                                     select v;

            return matchingRemembered.ToList();
        }

        /// <summary>
        /// Expects the stored username to be upper case, as StoreClientAuth writes it.
        /// </summary>
        private ClientAuth ReturnClientAuth(string username)
        {
            username = username.ToUpper();
            var matchingAuths = (from v in clientAuthSync.ReturnData()
                                 where v.Username == username
                                 select v);

            if (matchingAuths.Any())
            {
                return matchingAuths.First();
            }

            return null;
        }

        private ClientAuth ReturnClientAuth(int clientId)
        {
            var matchingAuths = (from v in clientAuthSync.ReturnData()
                                 where v.ClientID == clientId
                                 select v);

            if (matchingAuths.Any())
            {
                return matchingAuths.First();
            }

            return null;
        }

        /// <summary>
        /// Reads through the given context so that a match can be updated and saved there.
        /// </summary>
        private ClientAuth ReturnClientAuth(int clientId, DbContext context)
        {
            var matchingAuths = (from v in clientAuthSync.ReturnData(context)
                                 where v.ClientID == clientId
                                 select v);

            if (matchingAuths.Any())
            {
                return matchingAuths.First();
            }

            return null;
        }

        /// <summary>
        /// Signs in against locally stored credentials. It returns null for a blank username, an
        /// unknown username, a null hash or a hash mismatch. On a match, the TGID is refreshed and
        /// stored only when it differs from the computed value.
        /// </summary>
        public ClientAuth ReturnClientAuth(string username, string password)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                return null;
            }

            var passAuth = PasswordHelper.HashPassword(password);
            username = username.ToUpper();

            var auth = ReturnClientAuth(username);

            // SequenceEqual compares the stored hash with the new one element by element.
            if (auth != null && passAuth != null && auth.PassAuth.SequenceEqual(passAuth))
            {
                var encryptedClientId = DalbeNia.Web.Keys.EncryptionThread.RunEncrypt(auth.ClientID.ToString());

                // The TGID is the letter C followed by the encrypted client id.
                var currentId = String.Format("C{0}", encryptedClientId);
                if (!string.Equals(auth.TGID, currentId, StringComparison.Ordinal))
                {
                    auth.TGID = currentId;
                    // Written through the auth context only when the value changed, so an
                    // unchanged TGID causes no write on sign-in.
                    StoreClientAuth(auth);
                }
                return auth;
            }

            return null;
        }
        #endregion

        #region MicroI Record

        public IList<MicroIRecord> ReturnMicroIRecords()
        {
            return microIRecordSync.ReturnData();
        }

        /// <summary>
        /// Uses the same negative-id scheme as AddDrench, applied to record Ids.
        /// </summary>
        public void AddMicroIUsageRecord(MicroIRecord data)
        {
            var existingIds = from v in ReturnMicroIRecords()
                              select v;
            var negativeId = -10;
            if (existingIds.Any())
            {
                negativeId = (from v in existingIds
                              select v.Id).Min();
            }
            if (negativeId > -10)
            {
                negativeId = -10;
            }

            data.Id = negativeId - 1;

            microIRecordSync.AddRecord(data);
        }
        #endregion

        #region Error Logging

        /// <summary>
        /// Stores the error log as given; unlike the other add methods, no id is assigned here.
        /// </summary>
        public void AddErrorLog(ErrorLogSync errorLog)
        {
            errorLogSync.AddRecord(errorLog);
        }
        #endregion

        #region PaddockLookup

        private IList<PaddockLookup> ReturnPaddocks()
        {
            return paddockSync.ReturnData();
        }

        /// <summary>
        /// A null propertyId matches paddocks whose PropertyID is also null.
        /// </summary>
        public IEnumerable<PaddockLookup> ReturnPaddocksByProperty(int? propertyId)
        {
            return (from v in ReturnPaddocks()
                    where v.PropertyID == propertyId
                    select v).ToList();
        }

        /// <summary>
        /// Uses the same negative-id scheme as AddDrench, ignoring paddocks whose PaddockID is
        /// null.
        /// </summary>
        public void AddPaddock(PaddockLookup newPaddock)
        {
            var existingIds = from v in ReturnPaddocks()
                              select v;
            var negativeId = -10;
            if (existingIds.Any())
            {
                negativeId = (from v in existingIds.Where(v => v.PaddockID != null)
                              select v.PaddockID.Value).Min();
            }
            if (negativeId > -10)
            {
                negativeId = -10;
            }

            newPaddock.PaddockID = negativeId - 1;

            paddockSync.AddRecord(newPaddock);
        }
        #endregion

        #region InternetProxy
        /// <summary>
        /// Returns the first stored proxy setting, or null, read without a caller's context.
        /// </summary>
        public InternetProxySetting ReturnInternetProxySetting()
        {
            return ReturnInternetProxySetting(null);
        }

        /// <summary>
        /// With a context, the returned entity comes from that context, so edits made to it are
        /// written by that context's SaveChanges.
        /// </summary>
        private InternetProxySetting ReturnInternetProxySetting(DbContext context)
        {
            var list = context == null
                ? from v in internetProxySync.ReturnData()
                  select v
                : from v in internetProxySync.ReturnData(context)
                  select v;

            if (list.Any())
            {
                return list.First();
            }

            return null;
        }

        /// <summary>
        /// Returns false when no setting is stored. A stored setting whose UseProxy is null makes
        /// Value throw InvalidOperationException, which is passed on to the caller.
        /// </summary>
        public bool ReturnUseProxy()
        {
            try
            {
                var proxy = ReturnInternetProxySetting();

                if (proxy == null)
                {
                    return false;
                }

                return proxy.UseProxy.Value;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Single-row upsert: copies the record onto the existing setting and saves, or adds it
        /// when none exists. Returns the argument either way, not the tracked entity.
        /// </summary>
        public InternetProxySetting UpdateInternetProxySetting(InternetProxySetting record)
        {
            using (var context = InternetProxyHelper.CreateContext())
            {
                var existing = ReturnInternetProxySetting(context);

                if (existing != null)
                {
                    ChangeTrackingHelper.Clone(record, existing);
                    context.SaveChanges();
                    return record;
                }
                else
                {
                    internetProxySync.AddRecord(record);
                    return record;
                }
            }
        }

        /// <summary>
        /// Changes only UseProxy and leaves the other stored proxy values intact; when no setting
        /// exists, it creates one with just that flag.
        /// </summary>
        public InternetProxySetting UpdateUseInternetProxy(bool useProxy)
        {
            using (var context = InternetProxyHelper.CreateContext())
            {
                var existing = ReturnInternetProxySetting(context);

                if (existing != null)
                {
                    existing.UseProxy = useProxy;
                    context.SaveChanges();
                    return existing;
                }
                else
                {
                    var proxy = new InternetProxySetting();
                    proxy.UseProxy = useProxy;
                    internetProxySync.AddRecord(proxy);
                    return proxy;
                }
            }
        }
        #endregion

        #region Return MicroI Parameters

        /// <summary>
        /// Starts from the shared parameters for this animal type, camera kind and serial number,
        /// then applies client overrides. Only non-null override values (or non-blank ones, for
        /// focus heights) replace the base values, and when no override entry matches, the shared
        /// parameters come back unchanged.
        /// </summary>
        public BaseMicroIParameter ReturnClientMicroIParameters(int animalTypeId, bool isUEyeCamera, string microISerialNumber)
        {
            var baseParams = SharedSyncData.Instance.ReturnMicroIParameters(animalTypeId, isUEyeCamera, microISerialNumber);

            using (var context = Helper.CreateContext())
            {
                // Matches on animal type and camera kind only; entries with a null UEyeParameters
                // never match either this query or the default one.
                var matchingSerialParameters = from v in clientMicroIOverrideParameterSync.ReturnData(context)
                                               where v.AnimalTypeId.HasValue
                                                   && v.AnimalTypeId.Value == animalTypeId
                                                   && v.UEyeParameters != null
                                                   && v.UEyeParameters.Value == isUEyeCamera
                                               select v;

                var matchingDefaultParameters = from v in clientMicroIOverrideParameterSync.ReturnData(context)
                                                where v.AnimalTypeId == null
                                                      && v.UEyeParameters != null
                                                    && v.UEyeParameters.Value == isUEyeCamera
                                                select v;

                // The type-specific set is chosen whenever it has any entry, and only the first
                // entry of the chosen set is applied.
                var matching = matchingSerialParameters.Any() ? matchingSerialParameters : matchingDefaultParameters;

                if (matching.Any())
                {
                    var icdParameter = matching.First();

                    if (icdParameter.ClientMicroICameraExposureAuto != null)
                    {
                        baseParams.ClientMicroICameraExposureAuto = icdParameter.ClientMicroICameraExposureAuto;
                    }

                    if (icdParameter.ClientMicroICameraExposureValue != null)
                    {
                        baseParams.ClientMicroICameraExposureValue = icdParameter.ClientMicroICameraExposureValue;
                    }

                    if (icdParameter.ClientMicroIIlluminationValue != null)
                    {
                        baseParams.ClientMicroIIlluminationValue = icdParameter.ClientMicroIIlluminationValue;
                    }

                    if (icdParameter.ClientMicroIIlluminationValue != null)
                    {
                        baseParams.ClientMicroIIlluminationValue = icdParameter.ClientMicroIIlluminationValue;
                    }

                    // Blank focus heights are treated as unset.
                    if (!string.IsNullOrWhiteSpace(icdParameter.ClientMicroIManualFocusHeights))
                    {
                        baseParams.ClientMicroIManualFocusHeights = icdParameter.ClientMicroIManualFocusHeights;
                    }

                    if (icdParameter.ClientMicroIUEyeWellSearchExposure != null)
                    {
                        baseParams.ClientMicroIUEyeWellSearchExposure = icdParameter.ClientMicroIUEyeWellSearchExposure;
                    }

                    if (icdParameter.ClientMicroIWaitAfterMoveSec != null)
                    {
                        baseParams.ClientMicroIWaitAfterMoveSec = icdParameter.ClientMicroIWaitAfterMoveSec;
                    }

                    if (icdParameter.ClientMicroIWaitBeforeInitialSec != null)
                    {
                        baseParams.ClientMicroIWaitBeforeInitialSec = icdParameter.ClientMicroIWaitBeforeInitialSec;
                    }

                    if (icdParameter.StaffMicroICameraExposureAuto != null)
                    {
                        baseParams.StaffMicroICameraExposureAuto = icdParameter.StaffMicroICameraExposureAuto;
                    }

                    if (icdParameter.StaffMicroICameraExposureValue != null)
                    {
                        baseParams.StaffMicroICameraExposureValue = icdParameter.StaffMicroICameraExposureValue;
                    }

                    if (icdParameter.StaffMicroIIlluminationValue != null)
                    {
                        baseParams.StaffMicroIIlluminationValue = icdParameter.StaffMicroIIlluminationValue;
                    }

                    if (icdParameter.StaffMicroIIlluminationValue != null)
                    {
                        baseParams.StaffMicroIIlluminationValue = icdParameter.StaffMicroIIlluminationValue;
                    }

                    if (!string.IsNullOrWhiteSpace(icdParameter.StaffMicroIManualFocusHeights))
                    {
                        baseParams.StaffMicroIManualFocusHeights = icdParameter.StaffMicroIManualFocusHeights;
                    }

                    if (icdParameter.StaffMicroIUEyeWellSearchExposure != null)
                    {
                        baseParams.StaffMicroIUEyeWellSearchExposure = icdParameter.StaffMicroIUEyeWellSearchExposure;
                    }

                    if (icdParameter.StaffMicroIWaitAfterMoveSec != null)
                    {
                        baseParams.StaffMicroIWaitAfterMoveSec = icdParameter.StaffMicroIWaitAfterMoveSec;
                    }

                    if (icdParameter.StaffMicroIWaitBeforeInitialSec != null)
                    {
                        baseParams.StaffMicroIWaitBeforeInitialSec = icdParameter.StaffMicroIWaitBeforeInitialSec;
                    }

                    // A single override flag sets the live and test offset flags together.
                    if (icdParameter.OffsetIsFromHome != null)
                    {
                        baseParams.LiveOffsetIsFromHome = icdParameter.OffsetIsFromHome;
                        baseParams.TestOffsetIsFromHome = icdParameter.OffsetIsFromHome;
                    }
                }
            }

            return baseParams;
        }

        /// <summary>
        /// Returns null when the submission doesn't exist; otherwise the merged parameters for its
        /// animal type.
        /// </summary>
        public BaseMicroIParameter ReturnClientMicroIParametersBySubmissionSampleId(int submissionSampleId, bool isUEyeCamera, string microISerialNumber)
        {
            var ts = ReturnTestSubmission(submissionSampleId);

            if (ts == null)
            {
                return null;
            }

            return ReturnClientMicroIParameters(ts.AnimalTypeID, isUEyeCamera, microISerialNumber);
        }
        #endregion

        #endregion
    }
}
