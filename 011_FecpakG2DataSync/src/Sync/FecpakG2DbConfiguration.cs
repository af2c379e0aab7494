using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace FecpakG2DataSync.Sync
{
    /// <summary>
    /// This class contains a record of the config of the context
    /// </summary>
    public class FecpakG2DbConfiguration : DbConfiguration
    {       
        public FecpakG2DbConfiguration()
        {
            // Contexts without an explicit connection get SQL Server Compact 4.0 connections
            // through this provider name.
            SetDefaultConnectionFactory(new SqlCeConnectionFactory("System.Data.SqlServerCe.4.0"));
        }
    }
}
