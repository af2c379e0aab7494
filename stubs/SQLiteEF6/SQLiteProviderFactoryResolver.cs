// Stand-in: part of running EF6 on the served System.Data.SQLite provider under Mono, whose
// SQLiteConnection does not name its provider factory; EF6 asks this resolver instead.
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;

namespace SQLiteEF6
{
    public class SQLiteProviderFactoryResolver : IDbProviderFactoryResolver
    {
        private readonly IDbProviderFactoryResolver _inner;

        public SQLiteProviderFactoryResolver(IDbProviderFactoryResolver inner)
        {
            _inner = inner;
        }

        public DbProviderFactory ResolveProviderFactory(DbConnection connection)
        {
            if (connection is SQLiteConnection)
            {
                return SQLiteFactory.Instance;
            }
            return _inner.ResolveProviderFactory(connection);
        }
    }
}
