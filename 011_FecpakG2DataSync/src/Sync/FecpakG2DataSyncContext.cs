/*
 * Entity Framework 6 context for the main sync database, with one set per synced table: lookups,
 * device data and images, logs, MicroI records and sync status. Building its model registers an
 * initializer that migrates the database to the latest version using the main migrations
 * configuration. The schema is therefore brought up to date when the context is first used, not
 * when it is constructed.
 */
using System.Data.Entity;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync
{ 
    public class FecpakG2DataSyncContext : DbContext
    {
        public FecpakG2DataSyncContext(string connectionString)
            : base(connectionString)
        { }

        /// <summary>
        /// Used when no connection string is supplied; Helper.ConnectionString is read again on
        /// each construction.
        /// </summary>
        public FecpakG2DataSyncContext() 
            : this(Helper.ConnectionString)
        { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // EF caches the built model per context type, so this registration normally happens
            // once per app domain and not per context instance.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<FecpakG2DataSyncContext, MainDataContextMigrations.Configuration>());
            base.OnModelCreating(modelBuilder);
        }

        public DbSet<AnimalTypeLookup> AnimalTypes { get; set; }
        public DbSet<BreedLookup> Breeds { get; set; }
        public DbSet<ClientIcdParameter> ClientIcdParameters { get; set; }
        public DbSet<DrenchLookup> Drenches { get; set; }
        public DbSet<IndividualLookup> Individuals { get; set; }
        public DbSet<LabelLookup> Labels { get; set; }
        public DbSet<MeldatroData> MeldatroData { get; set; }
        public DbSet<MeldatroImage> MeldatroImages { get; set; }
        public DbSet<MeldatroLog> MeldatroLogs { get; set; }
        public DbSet<MeldatroStatus> MeldatroStatuses { get; set; }
        public DbSet<MobLookup> Mobs { get; set; }
        public DbSet<PaddockLookup> Paddocks { get; set; }
        public DbSet<PropertyLookup> Propertys { get; set; }
        public DbSet<SampleStatus> SampleStatuses { get; set; }
        public DbSet<StockClassLookup> StockClasses { get; set; }
        public DbSet<TestSubmissionSync> TestSubmissions { get; set; }
        public DbSet<StockConditionLookup> StockConditions { get; set; }
        public DbSet<MicroIRecord> MicroIRecords { get; set; }
        public DbSet<ErrorLogSync> ErrorLogs { get; set; }
        public DbSet<SyncStatus> SyncStatuses { get; set; }
        public DbSet<ClientMicroIOverrideParameter> ClientMicroIOverrideParameters { get; set; }
    }
}
