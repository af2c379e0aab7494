/*
 * Runs a two-way data sync by driving a fixed sequence of per-table sync objects and reporting
 * progress as a step count out of a known total. Synchronise uploads local changes and then
 * downloads server changes, while DownloadSynchronise only downloads. Both finish by calling
 * RecordSync with a flag that says whether the upload ran. Each step bumps a shared counter passed
 * by reference through UploadData and DownloadData. Messages and sub-steps raised by most table
 * sync objects are re-raised through this class's own events, so a caller can subscribe in one
 * place.
 */
using System;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync.Interface;
using FecpakG2DataSync.Sync.SyncClasses.Shared;

namespace FecpakG2DataSync.Sync
{
    public partial class SharedSyncData
    {
        /// <summary>
        /// Backing field for Instance. It stays null until the first access, which creates the
        /// single object that every later access returns.
        /// </summary>
        private static SharedSyncData _instance;
        /// <summary>
        /// Equals the number of RaiseMessage calls UploadData makes, one after each of its 13 table
        /// uploads.
        /// </summary>
        private const int UploadStepCount = 13;
        /// <summary>
        /// Total download steps used for progress. DownloadData raises 28 of them itself, one after
        /// CheckChanges and one after each of its 27 tables, then passes the counter on to
        /// DownloadMicroIParameters.
        /// </summary>
        private const int DownloadStepCount = 29;

        /// <summary>
        /// Lazily builds the instance on first use. Because the constructor is private, this is the
        /// only way to obtain one, so every caller shares the same sync objects and event
        /// subscribers.
        /// </summary>
        public static SharedSyncData Instance => _instance ?? (_instance = new SharedSyncData());

        #region Shared
        /// <summary>
        /// One sync object per table. Each is created with the instance and kept for its whole
        /// lifetime, so its event subscriptions are wired only once, in the constructor.
        /// </summary>
        private readonly ISyncClass<ClientSync> clientSync = new SyncClients();
        private readonly ISyncClass<LabelLookup> labelSync = new SyncLabels();
        private readonly ISyncClass<Entities.Shared.Company> companySync = new SyncCompanies();
        private readonly ISyncClass<ClientCompany> clientCompanySync = new SyncClientCompanyLink();
        private readonly ISyncClass<Representative> representativeSync = new SyncRepresentatives();
        private readonly ISyncClass<ClientCompanyRepresentative> clientCompanyRepSync = new SyncClientCompanyReps();
        private readonly ISyncClass<PropertyLookup> propertySync = new SyncProperties();
        private readonly ISyncClass<ServiceType> serviceTypeSync = new SyncServiceTypes();
        private readonly ISyncClass<CompanyServiceType> companyServiceTypeSync = new SyncCompanyServiceTypes();
        private readonly ISyncClass<AnimalType> animalTypeSync = new SyncAnimalTypes();
        private readonly ISyncClass<ServiceTypeAnimalType> serviceTypeAnimalTypeSync = new SyncServiceTypeAnimalTypes();
        private readonly ISyncClass<StockClass> stockClassSync = new SyncStockClasses();
        private readonly ISyncClass<Breed> breedSync = new SyncBreeds();
        private readonly ISyncClass<Product> productSync = new SyncProducts();
        private readonly ISyncClass<AnimalTypeProduct> animalTypeProductSync = new SyncAnimalTypeProducts();
        private readonly ISyncClass<CompanyProduct> companyProductSync = new SyncCompanyProducts();
        private readonly ISyncClass<Mob> mobSync = new SyncMobs();
        private readonly ISyncClass<Individual> individualSync = new SyncIndividuals();
        private readonly ISyncClass<SampleType> sampleTypeSync = new SyncSampleTypes();
        private readonly ISyncClass<Drench> drenchSync = new SyncDrenches();
        private readonly ISyncClass<PaddockLookup> paddockSync = new SyncPaddocks();
        private readonly ISyncClass<StockConditionLookup> stockConditionSync = new SyncStockConditions();
        private readonly ISyncClass<AnimalTypeDrenchLink> animalTypeDrenchLinkSync = new SyncAnimalTypeDrenchLink();
        private readonly ISyncClass<AnimalTypeSampleType> animalTypeSampleTypeSync = new SyncAnimalTypeSampleType();
        private readonly ISyncClass<Country> countrySync = new SyncCountry();
        private readonly ISyncClass<Gender> genderSync = new SyncGenders();
        /// <summary>
        /// The constructor attaches no handlers to this object, nor to sampleFullSync or
        /// staffAuthSync. Any MessageRaised or SubStep they raise therefore does not reach this
        /// class's listeners.
        /// </summary>
        private readonly ISyncClass<TestSubmissionFull> testSubmissionFullSync = new SyncTestSubmissionFull();
        private readonly ISyncClass<SampleFull> sampleFullSync = new SyncSampleFull();
        private readonly ISyncClass<MeldatroData> meldatroDataSync = new SyncMeldatroDataLabLite();
        private readonly ISyncClass<MicroIRecord> microiRecordSync = new SyncMicroIRecordLabLite();
        private readonly ISyncClass<MeldatroLog> meldatroLogSync = new SyncMeldatroLogLabLite();
        private readonly ISyncClass<BaseMicroIParameter> baseMicroIParameterSync = new SyncBaseMicroIParameters();
        private readonly ISyncClass<MicroIOverrideParameter> microIOverrideParameterSync = new SyncMicroIOverrideParameters();
        private readonly ISyncClass<StaffAuth> staffAuthSync = new SyncStaffAuth();
        private readonly ISyncClass<ErrorLogSync> errorLogSync = new SyncErrorLogLabLite();
        private readonly ISyncClass<ClientManagerStaff> clientManagerStaffSync = new SyncClientManagerStaff();
        #endregion

        /// <summary>
        /// Subscribes this class to MessageRaised and SubStep on 33 of the sync objects. Because
        /// the class is a singleton, each subscription is made once and is never removed.
        /// </summary>
        private SharedSyncData()
        {
            countrySync.MessageRaised += Sync_MessageRaised;
            clientSync.MessageRaised += Sync_MessageRaised;
            labelSync.MessageRaised += Sync_MessageRaised;
            companySync.MessageRaised += Sync_MessageRaised;
            clientCompanySync.MessageRaised += Sync_MessageRaised;
            representativeSync.MessageRaised += Sync_MessageRaised;
            clientCompanyRepSync.MessageRaised += Sync_MessageRaised;
            propertySync.MessageRaised += Sync_MessageRaised;
            serviceTypeSync.MessageRaised += Sync_MessageRaised;
            companyServiceTypeSync.MessageRaised += Sync_MessageRaised;
            animalTypeSync.MessageRaised += Sync_MessageRaised;
            serviceTypeAnimalTypeSync.MessageRaised += Sync_MessageRaised;
            stockClassSync.MessageRaised += Sync_MessageRaised;
            breedSync.MessageRaised += Sync_MessageRaised;
            productSync.MessageRaised += Sync_MessageRaised;
            animalTypeProductSync.MessageRaised += Sync_MessageRaised;
            companyProductSync.MessageRaised += Sync_MessageRaised;
            individualSync.MessageRaised += Sync_MessageRaised;
            mobSync.MessageRaised += Sync_MessageRaised;
            sampleTypeSync.MessageRaised += Sync_MessageRaised;
            drenchSync.MessageRaised += Sync_MessageRaised;
            paddockSync.MessageRaised += Sync_MessageRaised;
            stockConditionSync.MessageRaised += Sync_MessageRaised;
            animalTypeDrenchLinkSync.MessageRaised += Sync_MessageRaised;
            animalTypeSampleTypeSync.MessageRaised += Sync_MessageRaised;
            meldatroDataSync.MessageRaised += Sync_MessageRaised;
            microiRecordSync.MessageRaised += Sync_MessageRaised;
            meldatroLogSync.MessageRaised += Sync_MessageRaised;
            baseMicroIParameterSync.MessageRaised += Sync_MessageRaised;
            microIOverrideParameterSync.MessageRaised += Sync_MessageRaised;
            errorLogSync.MessageRaised += Sync_MessageRaised;
            genderSync.MessageRaised += Sync_MessageRaised;
            clientManagerStaffSync.MessageRaised += Sync_MessageRaised;

            countrySync.SubStep += Sync_SubStep;
            clientSync.SubStep += Sync_SubStep;
            labelSync.SubStep += Sync_SubStep;
            companySync.SubStep += Sync_SubStep;
            clientCompanySync.SubStep += Sync_SubStep;
            representativeSync.SubStep += Sync_SubStep;
            clientCompanyRepSync.SubStep += Sync_SubStep;
            propertySync.SubStep += Sync_SubStep;
            serviceTypeSync.SubStep += Sync_SubStep;
            companyServiceTypeSync.SubStep += Sync_SubStep;
            animalTypeSync.SubStep += Sync_SubStep;
            serviceTypeAnimalTypeSync.SubStep += Sync_SubStep;
            stockClassSync.SubStep += Sync_SubStep;
            breedSync.SubStep += Sync_SubStep;
            productSync.SubStep += Sync_SubStep;
            animalTypeProductSync.SubStep += Sync_SubStep;
            companyProductSync.SubStep += Sync_SubStep;
            individualSync.SubStep += Sync_SubStep;
            mobSync.SubStep += Sync_SubStep;
            sampleTypeSync.SubStep += Sync_SubStep;
            drenchSync.SubStep += Sync_SubStep;
            paddockSync.SubStep += Sync_SubStep;
            stockConditionSync.SubStep += Sync_SubStep;
            animalTypeDrenchLinkSync.SubStep += Sync_SubStep;
            animalTypeSampleTypeSync.SubStep += Sync_SubStep;
            meldatroDataSync.SubStep += Sync_SubStep;
            microiRecordSync.SubStep += Sync_SubStep;
            meldatroLogSync.SubStep += Sync_SubStep;
            baseMicroIParameterSync.SubStep += Sync_SubStep;
            microIOverrideParameterSync.SubStep += Sync_SubStep;
            errorLogSync.SubStep += Sync_SubStep;
            genderSync.SubStep += Sync_SubStep;
            clientManagerStaffSync.SubStep += Sync_SubStep;
        }

        /// <summary>
        /// MessageRaised carries both free-text messages and step-count progress. SubStep carries
        /// finer progress from inside a single table sync.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageRaised;
        public event EventHandler<MessageEventArgs> SubStep;

        /// <summary>
        /// Re-raises a table sync's message and keeps that sync object as the sender, so a listener
        /// can tell which table it came from.
        /// </summary>
        private void Sync_MessageRaised(object sender, MessageEventArgs e)
        {
            MessageRaised?.Invoke(sender, e);
        }

        /// <summary>
        /// Passes a table sync's sub-step progress through unchanged, keeping the original sender.
        /// </summary>
        private void Sync_SubStep(object sender, MessageEventArgs e)
        {
            SubStep?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises the coordinator's own text message with a null sender, which sets it apart from
        /// the forwarded table messages.
        /// </summary>
        private void RaiseMessage(string message)
        {
            MessageRaised?.Invoke(null, new MessageEventArgs(message));
        }

        /// <summary>
        /// Reports overall progress as stepsComplete out of numberOfSteps, again with a null
        /// sender.
        /// </summary>
        private void RaiseMessage(int numberOfSteps, int stepsComplete)
        {
            MessageRaised?.Invoke(null, new MessageEventArgs(numberOfSteps, stepsComplete));
        }

        /// <summary>
        /// Full sync. The total is 13 + 29 = 42. The counter starts at 1, the upload's 13 steps
        /// bring it to 14, and DownloadData's own 28 steps bring it to 42 before the MicroI
        /// parameter step gets the counter.
        /// </summary>
        public void Synchronise()
        {
            int numberOfSteps = UploadStepCount +
                                DownloadStepCount;

            // Starts at 1 rather than 0, so the very first progress message already shows one step
            // done.
            int stepsCompleted = 1;

            RaiseMessage(numberOfSteps, stepsCompleted);

            // The upload must run before the download, and both share the same counter, so the
            // download's progress continues from where the upload stopped.
            UploadData(ref stepsCompleted, ref numberOfSteps);
            DownloadData(ref stepsCompleted, ref numberOfSteps);

            // Runs only if both phases return without throwing. An exception in any step skips
            // this call.
            RecordSync(true);
        }

        /// <summary>
        /// Download-only sync. The total is DownloadStepCount alone, and the counter again starts
        /// at 1 before DownloadData adds its steps.
        /// </summary>
        public void DownloadSynchronise()
        {
            int numberOfSteps = DownloadStepCount;

            int stepsCompleted = 1;

            RaiseMessage(numberOfSteps, stepsCompleted);

            DownloadData(ref stepsCompleted, ref numberOfSteps);

            // Passes false, in contrast to Synchronise's true, to mark that no upload ran before
            // this download.
            RecordSync(false);
        }

        /// <summary>
        /// This method upload data.
        /// </summary>
        /// <param name="currentStep">Current step</param>
        /// <param name="totalSteps">Total number of steps</param>
        public void UploadData(ref int currentStep, ref int totalSteps)
        {
            // Runs before any table is uploaded. The table uploads below then run in a fixed
            // order, and the counter advances after each one whatever was sent.
            CopyCapturedDataToCorrectDB();

            // The error-log upload comes first. Each step increments currentStep before reporting
            // it, so after 13 steps the caller's counter has grown by exactly 13.
            errorLogSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            clientSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            clientCompanySync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            clientCompanyRepSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            breedSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            testSubmissionFullSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            mobSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            paddockSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            individualSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            drenchSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            sampleFullSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            meldatroDataSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            meldatroLogSync.UploadData();
            RaiseMessage(totalSteps, ++currentStep);

            // Runs only after all 13 uploads and their progress messages have finished.
            CleanupSynchronisedData();
        }

        /// <summary>
        /// This method downloads the data.
        /// </summary>
        /// <param name="currentStep">Current step</param>
        /// <param name="totalSteps">Total number of steps</param>
        public void DownloadData(ref int currentStep, ref int totalSteps)
        {
            // A single call that yields per-table flags. Every download below is skipped unless
            // its flag is set.
            var changes = CheckChanges();

            // Reports the change check as a step of its own, before any table is downloaded.
            RaiseMessage(totalSteps, ++currentStep);

            // A skipped table still advances the counter on the next line, so the total is reached
            // whether zero or all 27 tables had changes. For example, if only LabelRequired is
            // set, one download runs and still 28 steps are reported.
            if (changes.ClientRequired)
                clientSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.LabelRequired)
                labelSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.CompanyRequired)
                companySync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.ClientCompanyLinkRequired)
                clientCompanySync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.RepresentitiveRequired)
                representativeSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.ClientCompanyRepRequired)
                clientCompanyRepSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.PropertyRequired)
                propertySync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.ServiceTypeRequired)
                serviceTypeSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.CompanyServiceTypeRequired)
                companyServiceTypeSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.AnimalTypeRequired)
                animalTypeSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.ServiceTypeAnimalTypeRequired)
                serviceTypeAnimalTypeSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.StockClassRequired)
                stockClassSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.BreedRequired)
                breedSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.ProductRequired)
                productSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.AnimalTypeProductRequired)
                animalTypeProductSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.CompanyProductRequired)
                companyProductSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.IndividualRequired)
                individualSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.MobRequired)
                mobSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.SampleTypeRequired)
                sampleTypeSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.DrenchRequired)
                drenchSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.PaddockRequired)
                paddockSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.StockConditionRequired)
                stockConditionSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.AnimalTypeDrenchLinkRequired)
                animalTypeDrenchLinkSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.AnimalTypeSampleTypeRequired)
                animalTypeSampleTypeSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.CountryRequired)
                countrySync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.GenderRequired)
                genderSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            if (changes.ClientManagerStaffRequired)
                clientManagerStaffSync.DownloadData();

            RaiseMessage(totalSteps, ++currentStep);

            // Receives the same ref counter and total, so its progress continues from the value
            // reached here. In a full sync that value is 42, and in a download-only sync it is 29.
            DownloadMicroIParameters(ref currentStep, ref totalSteps);
        }

    }
}
