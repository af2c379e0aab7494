/*
 * Entity Framework 6 context for the shared MicroI tables, holding base and override parameters,
 * and connecting through Helper.SharedConnectionString unless a connection string is supplied.
 */
using System.Data.Entity;
using FecpakG2DataSync.AuthDataContextMigrations;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync
{
    public class FecpakG2SharedDataSyncContext : DbContext
    {
        public FecpakG2SharedDataSyncContext(string connectionString)
            : base(connectionString)
        { }

        public FecpakG2SharedDataSyncContext()
            : this(Helper.SharedConnectionString)
        { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // As in the LabLite context, the initializer registered here is keyed to the auth
            // context type with the auth migrations configuration.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<FecpakG2DataSyncAuthContext, AuthDataContextMigrations.Configuration>());
            base.OnModelCreating(modelBuilder);
        }

        public DbSet<BaseMicroIParameter> BaseMicroIParamters { get; set; }
        public DbSet<MicroIOverrideParameter> MicroIOverrideParameters { get; set; }
    }
}
