/*
 * Entity Framework 6 context over the client and staff authentication tables; the parameterless
 * constructor takes its connection string from AuthHelper, and the other constructor accepts one
 * directly.
 */
using System.Data.Entity;
using FecpakG2DataSync.AuthDataContextMigrations;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync
{
    public class FecpakG2DataSyncAuthContext : DbContext
    {
        public FecpakG2DataSyncAuthContext(string connectionString)
            : base(connectionString)
        { }

        public FecpakG2DataSyncAuthContext()
            : this(AuthHelper.ConnectionString)
        { }

        public DbSet<ClientAuth> ClientAuths { get; set; }
        public DbSet<StaffAuth> StaffAuths { get; set; }
    }
}
