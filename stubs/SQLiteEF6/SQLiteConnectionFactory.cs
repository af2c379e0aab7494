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
            var builder = new SQLiteConnectionStringBuilder(nameOrConnectionString);
            // Under Mono with MONO_IOMAP the program's Windows paths reach files with '/' in place
            // of '\'; the native engine is given the same file.
            if (Environment.OSVersion.Platform == PlatformID.Unix && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_IOMAP")) && builder.DataSource != null)
            {
                builder.DataSource = builder.DataSource.Replace('\\', '/');
            }
            // The engine makes the file but not its folder.
            var folder = builder.DataSource == null ? null : Path.GetDirectoryName(builder.DataSource);
            if (!string.IsNullOrEmpty(folder) && builder.DataSource != ":memory:")
            {
                Directory.CreateDirectory(folder);
            }
            return new SQLiteConnection(builder.ConnectionString);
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
