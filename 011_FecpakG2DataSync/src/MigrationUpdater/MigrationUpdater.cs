/*
 * Brings each local database file up to its latest Entity Framework migration. There is one static
 * method per database, and each builds a DbMigrator from that database's migrations Configuration
 * and calls Update only when GetPendingMigrations returns something. Every method first creates
 * the database folder, so a later create or migrate has somewhere to write. Four of the five
 * methods skip migrating when their file is absent, so they never create a database; the auth
 * method migrates whether or not its file exists. The methods share no state and can be called in
 * any order.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.MigrationUpdater
{
    public class MigrationUpdater
    {

        public static void UpdateMainDatabase()
        {
            if (!Directory.Exists(Helper.DbDirectory))
            {
                Directory.CreateDirectory(Helper.DbDirectory);
            }
            if (File.Exists(Helper.DbFile))
            {
                var c = new System.Data.Entity.Migrations.DbMigrator(new MainDataContextMigrations.Configuration());

                if (c.GetPendingMigrations().Any())
                {
                    c.Update();
                }
            }
        }

        public static void UpdateAuthDatabase()
        {
            if (!Directory.Exists(AuthHelper.DbDirectory))
            {
                Directory.CreateDirectory(AuthHelper.DbDirectory);
            }
            var c = new System.Data.Entity.Migrations.DbMigrator(new AuthDataContextMigrations.Configuration());

            if (c.GetPendingMigrations().Any())
            {
                // When migrations are pending and the applied history lacks this named migration,
                // the existing auth file is deleted, so Update starts from no file instead of
                // migrating the existing one.
                if (!c.GetDatabaseMigrations().Contains(@"201807152238404_initial") && File.Exists(AuthHelper.DbFile))
                {
                    File.Delete(AuthHelper.DbFile);
                }
                // A new migrator is built after the possible delete, so Update does not reuse the
                // instance that already queried the old file.
                c = new System.Data.Entity.Migrations.DbMigrator(new AuthDataContextMigrations.Configuration());
                c.Update();
            }
        }

        public static void UpdateInternetProxyDatabase()
        {
            if (!Directory.Exists(InternetProxyHelper.DbDirectory))
            {
                Directory.CreateDirectory(InternetProxyHelper.DbDirectory);
            }
            if (File.Exists(InternetProxyHelper.DbFile))
            {
                var c = new System.Data.Entity.Migrations.DbMigrator(new InternetProxyContextMigrations.Configuration());

                if (c.GetPendingMigrations().Any())
                {
                    c.Update();
                }
            }
        }

        public static void UpdateSharedDataSyncDatabase()
        {
            if (!Directory.Exists(Helper.DbDirectory))
            {
                Directory.CreateDirectory(Helper.DbDirectory);
            }
            if (File.Exists(Helper.SharedDbFile))
            {
                var c = new System.Data.Entity.Migrations.DbMigrator(new FecpakG2SharedDataSyncContextMigrations.Configuration());

                if (c.GetPendingMigrations().Any())
                {
                    c.Update();
                }
            }
        }

        public static void UpdateLabLiteDataSyncDatabase()
        {
            if (!Directory.Exists(Helper.DbDirectory))
            {
                Directory.CreateDirectory(Helper.DbDirectory);
            }
            if (File.Exists(Helper.LabLiteDbFile))
            {
                var c = new System.Data.Entity.Migrations.DbMigrator(new FecpakG2LabLiteDataSyncContextMigrations.Configuration());

                if (c.GetPendingMigrations().Any())
                {
                    c.Update();
                }
            }
        }
       

    }
}
