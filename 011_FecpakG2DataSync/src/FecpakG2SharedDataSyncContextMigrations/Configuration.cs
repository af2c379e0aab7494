/*
 * Sets up Entity Framework migrations for the shared sync context. Model changes update the schema
 * automatically, data loss is allowed, and Seed inserts nothing.
 */
using FecpakG2DataSync.Sync;
using FecpakG2DataSync.Entities;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace FecpakG2DataSync.FecpakG2SharedDataSyncContextMigrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<FecpakG2SharedDataSyncContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            AutomaticMigrationDataLossAllowed = true;
            MigrationsDirectory = "FecpakG2SharedDataSyncContext";
        }

        protected override void Seed(FecpakG2SharedDataSyncContext context)
        {
        }
    }
}
