/*
 * Entity Framework 6 context for the internet proxy settings table, connecting through
 * InternetProxyHelper unless a connection string is passed in.
 */
using System.Data.Entity;
using FecpakG2DataSync.AuthDataContextMigrations;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync
{
    public class FecpakG2InternetProxyContext : DbContext
    {
        public FecpakG2InternetProxyContext(string connectionString)
            : base(connectionString)
        { }

        public FecpakG2InternetProxyContext()
            : this(InternetProxyHelper.ConnectionString)
        { }

        /// <summary>
        /// No initializer is set here, so whatever is registered for this type, or EF's default,
        /// applies.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
        }

        public DbSet<InternetProxySetting> InternetProxy { get; set; }
    }
}
