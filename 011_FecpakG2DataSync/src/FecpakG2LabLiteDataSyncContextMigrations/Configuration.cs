/*
 * Sets up Entity Framework migrations for the lab-lite sync context. Schema changes are applied
 * automatically, even when they drop columns and lose data, and Seed adds no rows.
 */
using FecpakG2DataSync.Sync;
using FecpakG2DataSync.Entities;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace FecpakG2DataSync.FecpakG2LabLiteDataSyncContextMigrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<FecpakG2LabLiteDataSyncContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            AutomaticMigrationDataLossAllowed = true;
            MigrationsDirectory = "FecpakG2LabLiteDataSyncContext";
        }

        protected override void Seed(FecpakG2LabLiteDataSyncContext context)
        {
        }
    }
}
