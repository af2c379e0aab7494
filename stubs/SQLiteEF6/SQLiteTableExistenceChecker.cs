// Stand-in: tells EF6 whether a SQLite database already holds any of the model's tables, so an
// empty database file is filled instead of being taken as up to date.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace SQLiteEF6
{
    public class SQLiteTableExistenceChecker : TableExistenceChecker
    {
        public override bool AnyModelTableExistsInDatabase(ObjectContext context, DbConnection connection, IEnumerable<EntitySet> modelTables, string edmMetadataContextTableName)
        {
            var names = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            var wasClosed = connection.State != System.Data.ConnectionState.Open;
            if (wasClosed)
            {
                connection.Open();
            }
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            names.Add(reader.GetString(0));
                        }
                    }
                }
            }
            finally
            {
                if (wasClosed)
                {
                    connection.Close();
                }
            }
            return modelTables.Any(t => names.Contains(GetTableName(t))) || names.Contains(edmMetadataContextTableName);
        }
    }
}
