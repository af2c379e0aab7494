/*
 * Configures Entity Framework for the local database files, choosing SQL Server Compact or SQLite
 * as the default connection factory according to LocalDatabaseProvider. The SQLite provider
 * factory, provider services, migration SQL generator and table existence checker are registered
 * whichever engine is chosen. Once the configuration has loaded, the provider factory resolver is
 * wrapped in a SQLite resolver. LocalDatabaseProvider reads the app setting on every call and,
 * without it, checks the registered ADO.NET providers.
 */
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Linq;
using SQLiteEF6;

namespace FecpakG2DataSync.Sync
{
    /// <summary>
    /// This class contains a record of the config of the context
    /// </summary>
    public class FecpakG2DbConfiguration : DbConfiguration
    {
        private const string SqlCeProvider = "System.Data.SqlServerCe.4.0";
        private const string SQLiteProvider = "System.Data.SQLite";

        /// <summary>
        /// Engine of the local database files: the "LocalDatabaseProvider" app setting
        /// (System.Data.SqlServerCe.4.0 or System.Data.SQLite); without it SQL Server Compact where
        /// it is installed, else SQLite.
        /// </summary>
        public static string LocalDatabaseProvider
        {
            get
            {
                var setting = ConfigurationManager.AppSettings["LocalDatabaseProvider"];
                if (!string.IsNullOrWhiteSpace(setting))
                {
                    return setting;
                }
                // A blank or whitespace setting falls through to here, where the machine's
                // registered provider table is searched for a row whose InvariantName exactly
                // equals the SQL Server Compact name.
                var installed = DbProviderFactories.GetFactoryClasses().Rows.Cast<DataRow>().Any(r => string.Equals(r["InvariantName"] as string, SqlCeProvider));
                return installed ? SqlCeProvider : SQLiteProvider;
            }
        }

        public FecpakG2DbConfiguration()
        {
            // Only the default connection factory depends on the engine; the SQLite registrations
            // below run in both branches.
            if (LocalDatabaseProvider == SQLiteProvider)
            {
                SetDefaultConnectionFactory(new SQLiteConnectionFactory());
            }
            else
            {
                SetDefaultConnectionFactory(new SqlCeConnectionFactory(SqlCeProvider));
            }

            SetProviderFactory(SQLiteProvider, SQLiteFactory.Instance);
            SetProviderServices(SQLiteProvider, (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetMigrationSqlGenerator(SQLiteProvider, () => new SQLiteMigrationSqlGenerator());
            SetTableExistenceChecker(SQLiteProvider, new SQLiteTableExistenceChecker());
            // The existing resolver is handed to the SQLite resolver rather than discarded, so the
            // wrapper receives the previous resolver it replaces.
            Loaded += (s, e) => e.ReplaceService<IDbProviderFactoryResolver>((resolver, key) => new SQLiteProviderFactoryResolver(resolver));
        }
    }
}
