/*
 * Sets up Entity Framework migrations for the main sync context. Schema changes apply
 * automatically, data loss is permitted, and no seed data is written.
 */
using FecpakG2DataSync.Sync;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace FecpakG2DataSync.MainDataContextMigrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<FecpakG2DataSyncContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            MigrationsDirectory = "MainDataContextMigrations";
            AutomaticMigrationDataLossAllowed = true;
        }

        protected override void Seed(FecpakG2DataSyncContext context)
        {
        
        }
    }
}
