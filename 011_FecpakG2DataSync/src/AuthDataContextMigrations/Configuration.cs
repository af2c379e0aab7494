namespace FecpakG2DataSync.AuthDataContextMigrations
{
    using FecpakG2DataSync.Sync;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<FecpakG2DataSyncAuthContext>
    {
        public Configuration()
        {
            // Model changes without a matching migration are applied automatically at startup.
            AutomaticMigrationsEnabled = true;
            // Lets automatic migrations drop columns or tables, so stored sign-in data can be
            // lost.
            AutomaticMigrationDataLossAllowed = true;
            // Must match the migrations namespace so the explicit migrations are found.
            MigrationsDirectory = "AuthDataContextMigrations";
            
        }

        protected override void Seed(FecpakG2DataSyncAuthContext context)
        {
            // This method will be called after migrating to the latest version.

            // You can use the DbSet<T>.AddOrUpdate() helper extension method 
            // to avoid creating duplicate seed data.
        }
    }
}
