/*
 * Sets up Entity Framework migrations for the internet proxy context. Schema updates run
 * automatically and may lose data, and Seed is empty.
 */
using FecpakG2DataSync.Sync;
using System.Data.Entity.Migrations;

namespace FecpakG2DataSync.InternetProxyContextMigrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<FecpakG2InternetProxyContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            AutomaticMigrationDataLossAllowed = true;
            MigrationsDirectory = "InternetProxyContextMigrations";
        }

        protected override void Seed(FecpakG2InternetProxyContext context)
        {

        }
    }
}
