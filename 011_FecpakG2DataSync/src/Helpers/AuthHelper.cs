using FecpakG2DataSync.Entities;
using ObvoTia.Extensions;
using FecpakG2DataSync.Sync;

namespace FecpakG2DataSync.Helpers
{
    /// <summary>
    /// Helper class for creating instances of the auth context class.
    /// </summary>
    public class AuthHelper
    {
        /// <summary>
        /// Returns the directory that the database is stored in.
        /// </summary>
        public static string DbDirectory
        {
            get
            {
                return Helper.DbDirectory;
            }
        }

        /// <summary>
        /// Returns the database file that the database is stored in.
        /// </summary>
        public static string DbFile
        {
            get
            {
                // A single auth database for every client, not split per client.
                return string.Format("{0}\\FecpakG2Local_ClientData-Auth.db", DbDirectory);
            }
        }

        public static string ConnectionString
        {
            get
            {
                // This string sets no Max Database Size.
                return string.Format("Data Source={0}", DbFile);
            }
        }


        /// <summary>
        /// creates a context using the correct connection string.
        /// </summary>
        public static FecpakG2DataSyncAuthContext CreateContext()
        {
            return new FecpakG2DataSyncAuthContext(ConnectionString);
        }
    }
}
