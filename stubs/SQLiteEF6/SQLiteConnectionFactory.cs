// Stand-in: opens a local database file with the served System.Data.SQLite provider for a
// context built from a "Data Source=<file>" connection string.
using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;

namespace SQLiteEF6
{
    public class SQLiteConnectionFactory : IDbConnectionFactory
    {
        static SQLiteConnectionFactory()
        {
            LoadInterop();
        }

        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new SQLiteConnection(nameOrConnectionString);
        }

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        /// <summary>
        /// Loads SQLite.Interop.dll from the program folder by its full path, so it is found by
        /// name later even when the managed assemblies run from a shadow copy elsewhere.
        /// </summary>
        private static void LoadInterop()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return;
            }
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLite.Interop.dll");
            if (!File.Exists(path))
            {
                path = Path.Combine(Path.GetDirectoryName(new Uri(typeof(SQLiteConnectionFactory).Assembly.CodeBase).LocalPath), "SQLite.Interop.dll");
            }
            if (File.Exists(path))
            {
                try
                {
                    dlopen(path, 2 | 0x100); // RTLD_NOW | RTLD_GLOBAL
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
