/*
 * Entity Framework 6 context for the LabLite database, covering clients, companies,
 * representatives, products, service, animal and sample types, stock, drench and test submission
 * tables together with their link tables. It connects through Helper.LabLiteConnectionString
 * unless a connection string is given. It mixes lookup entity types (labels, properties, paddocks,
 * stock conditions) with full entity types for breeds, stock classes, animal types, mobs,
 * individuals and drenches, unlike the main context, which uses lookup types for those.
 */
using System.Data.Entity;
using FecpakG2DataSync.AuthDataContextMigrations;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync
{
    public class FecpakG2LabLiteDataSyncContext : DbContext
    {
        public FecpakG2LabLiteDataSyncContext(string connectionString)
            : base(connectionString)
        { }

        public FecpakG2LabLiteDataSyncContext()
            : this(Helper.LabLiteConnectionString)
        { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Registers a migrate-to-latest initializer keyed to the FecpakG2DataSyncAuthContext
            // type with the auth migrations configuration; EF looks up initializers by context
            // type.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<FecpakG2DataSyncAuthContext, AuthDataContextMigrations.Configuration>());
            base.OnModelCreating(modelBuilder);
        }

        public DbSet<ClientSync> Clients { get; set; }
        public DbSet<LabelLookup> Labels { get; set; }
        public DbSet<Company> Companies { get; set; }
        public DbSet<ClientCompany> ClientCompanies { get; set; }
        public DbSet<Representative> Representatives { get; set; }
        public DbSet<ClientCompanyRepresentative> ClientCompanyRepresentatives { get; set; }
        public DbSet<PropertyLookup> Properties { get; set; }
        public DbSet<ServiceType> ServiceTypes { get; set; }
        public DbSet<CompanyServiceType> CompanyServiceTypes { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<Breed> Breeds { get; set; }
        public DbSet<StockClass> StockClasses { get; set; }
        public DbSet<AnimalType> AnimalTypes { get; set; }
        public DbSet<ServiceTypeAnimalType> ServiceTypeAnimalTypes { get; set; }
        public DbSet<AnimalTypeProduct> AnimalTypeProducts { get; set; }
        public DbSet<CompanyProduct> CompanyProducts { get; set; }
        public DbSet<Country> Countries { get; set; }
        public DbSet<Mob> Mobs { get; set; }
        public DbSet<Individual> Individuals { get; set; }
        public DbSet<SampleType> SampleTypes { get; set; }
        public DbSet<Drench> Drenches { get; set; }
        public DbSet<PaddockLookup> Paddocks { get; set; }
        public DbSet<StockConditionLookup> StockConditions { get; set; }
        public DbSet<AnimalTypeDrenchLink> AnimalTypeDrenchLinks { get; set; }
        public DbSet<AnimalTypeSampleType> AnimalTypeSampleTypes { get; set; }
        public DbSet<Gender> Genders { get; set; }
        /// <summary>
        /// TestSubmissionsIC uses TestSubmissionSync, the same type as the main context's
        /// TestSubmissions set, while TestSubmissions here uses TestSubmissionFull, so the same set
        /// name yields different entity types in the two contexts.
        /// </summary>
        public DbSet<TestSubmissionSync> TestSubmissionsIC { get; set; }
        public DbSet<TestSubmissionFull> TestSubmissions { get; set; }
        public DbSet<SampleFull> Samples { get; set; }
        /// <summary>
        /// The Meldatro, MicroI, error log and sync status sets use the same entity types as the
        /// main context.
        /// </summary>
        public DbSet<MeldatroData> MeldatroData { get; set; }
        public DbSet<MeldatroImage> MeldatroImages { get; set; }
        public DbSet<MeldatroLog> MeldatroLogs { get; set; }
        public DbSet<MeldatroStatus> MeldatroStatuses { get; set; }
        public DbSet<MicroIRecord> MicroIRecords { get; set; }
        public DbSet<ErrorLogSync> ErrorLogs { get; set; }
        public DbSet<ClientManagerStaff> ClientManagerStaff { get; set; }
        public DbSet<SyncStatus> SyncStatuses { get; set; }
    }
}
