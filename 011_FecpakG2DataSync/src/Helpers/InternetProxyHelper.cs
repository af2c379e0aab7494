using FecpakG2DataSync.Entities;
using ObvoTia.Extensions;
using FecpakG2DataSync.Sync;

namespace FecpakG2DataSync.Helpers
{
    /// <summary>
    /// Helper class for creating instances of the internet proxy context class.
    /// </summary>
    public class InternetProxyHelper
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
                // A single proxy settings database, not split by client or agent.
                return string.Format("{0}\\FecpakG2Local_Internet-Proxy.db", DbDirectory);
            }
        }

        public static string ConnectionString
        {
            get
            {
                // Unlike the client and agent stores, this string sets no Max Database Size.
                return string.Format("Data Source={0}", DbFile);
            }
        }


        /// <summary>
        /// creates a context using the correct connection string.
        /// </summary>
        public static FecpakG2InternetProxyContext CreateContext()
        {
            return new FecpakG2InternetProxyContext(ConnectionString);
        }
    }
}
