// Stand-in: the served EF6 SQLite provider has no migrations SQL generator, so EF6 could neither
// create a database from the model nor apply migrations on SQLite. This turns the migration
// operations the project's contexts produce into SQLite statements. Changes SQLite cannot make
// in place (column type or nullability, keys and foreign keys added to an existing table) are
// left out.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Data.SQLite.EF6;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SQLiteEF6
{
    public class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            var services = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
            ProviderManifest = services.GetProviderManifest(providerManifestToken);

            var statements = new List<MigrationStatement>();
            foreach (var operation in migrationOperations)
            {
                foreach (var sql in Generate(operation))
                {
                    // Every statement keeps SuppressTransaction false, so a SqlOperation that asks
                    // to run outside a transaction is still run inside one, unlike EF6's SQL
                    // Server generator, which copies that flag.
                    statements.Add(new MigrationStatement { Sql = sql });
                }
            }
            return statements;
        }

        private IEnumerable<string> Generate(MigrationOperation operation)
        {
            switch (operation)
            {
                case CreateTableOperation create:
                    yield return CreateTable(create);
                    break;
                case DropTableOperation drop:
                    yield return "DROP TABLE " + Quote(TableName(drop.Name));
                    break;
                case RenameTableOperation rename:
                    yield return "ALTER TABLE " + Quote(TableName(rename.Name)) + " RENAME TO " + Quote(TableName(rename.NewName));
                    break;
                case AddColumnOperation add:
                    yield return "ALTER TABLE " + Quote(TableName(add.Table)) + " ADD COLUMN " + ColumnDefinition(add.Column, true);
                    break;
                case DropColumnOperation dropColumn:
                    yield return "ALTER TABLE " + Quote(TableName(dropColumn.Table)) + " DROP COLUMN " + Quote(dropColumn.Name);
                    break;
                case RenameColumnOperation renameColumn:
                    yield return "ALTER TABLE " + Quote(TableName(renameColumn.Table)) + " RENAME COLUMN " + Quote(renameColumn.Name) + " TO " + Quote(renameColumn.NewName);
                    break;
                case CreateIndexOperation index:
                    yield return string.Format("CREATE {0}INDEX {1} ON {2} ({3})", index.IsUnique ? "UNIQUE " : "",
                        Quote(IndexName(index.Table, index.Name)), Quote(TableName(index.Table)), string.Join(", ", index.Columns.Select(Quote)));
                    break;
                case DropIndexOperation dropIndex:
                    yield return "DROP INDEX IF EXISTS " + Quote(IndexName(dropIndex.Table, dropIndex.Name));
                    break;
                case HistoryOperation history:
                    foreach (var tree in history.CommandTrees)
                    {
                        yield return HistoryCommand(tree);
                    }
                    break;
                case SqlOperation sqlOperation:
                    yield return sqlOperation.Sql;
                    break;
            }
        }

        private string CreateTable(CreateTableOperation create)
        {
            var keyColumns = create.PrimaryKey == null ? new List<string>() : create.PrimaryKey.Columns.ToList();
            // A single integer identity key becomes SQLite's own auto-numbered row id.
            var identityKey = keyColumns.Count == 1
                ? create.Columns.FirstOrDefault(c => c.Name == keyColumns[0] && c.IsIdentity && IsInteger(c.Type))
                : null;

            var parts = new List<string>();
            foreach (var column in create.Columns)
            {
                if (column == identityKey)
                {
                    parts.Add(Quote(column.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL");
                }
                else
                {
                    parts.Add(ColumnDefinition(column, false));
                }
            }
            if (identityKey == null && keyColumns.Count > 0)
            {
                parts.Add("PRIMARY KEY (" + string.Join(", ", keyColumns.Select(Quote)) + ")");
            }
            return "CREATE TABLE " + Quote(TableName(create.Name)) + " (" + string.Join(", ", parts) + ")";
        }

        private string ColumnDefinition(ColumnModel column, bool adding)
        {
            var sql = new StringBuilder();
            sql.Append(Quote(column.Name)).Append(' ').Append(StoreType(column));
            var nullable = column.IsNullable ?? true;
            if (!nullable)
            {
                sql.Append(" NOT NULL");
            }
            if (column.DefaultValueSql != null)
            {
                sql.Append(" DEFAULT (").Append(column.DefaultValueSql).Append(')');
            }
            else if (column.DefaultValue != null)
            {
                sql.Append(" DEFAULT ").Append(Literal(column.DefaultValue));
            }
            else if (adding && !nullable)
            {
                // SQLite needs a default to add a NOT NULL column to rows that already exist.
                sql.Append(" DEFAULT ").Append(Literal(column.ClrDefaultValue));
            }
            return sql.ToString();
        }

        private string StoreType(ColumnModel column)
        {
            if (!string.IsNullOrWhiteSpace(column.StoreType))
            {
                return column.StoreType;
            }
            var edmType = PrimitiveType.GetEdmPrimitiveType(column.Type);
            return ProviderManifest.GetStoreType(TypeUsage.CreateDefaultTypeUsage(edmType)).EdmType.Name;
        }

        private static bool IsInteger(PrimitiveTypeKind kind)
        {
            return kind == PrimitiveTypeKind.Int32 || kind == PrimitiveTypeKind.Int64 || kind == PrimitiveTypeKind.Int16 || kind == PrimitiveTypeKind.Byte;
        }

        /// <summary>
        /// Writes the migrations history row change as SQL with its values inline.
        /// </summary>
        private string HistoryCommand(DbModificationCommandTree tree)
        {
            var table = Quote(((DbScanExpression)tree.Target.Expression).Target.Table ?? ((DbScanExpression)tree.Target.Expression).Target.Name);
            switch (tree)
            {
                case DbInsertCommandTree insert:
                    var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table,
                        string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name))),
                        string.Join(", ", clauses.Select(c => Literal(((DbConstantExpression)c.Value).Value))));
                case DbDeleteCommandTree delete:
                    return "DELETE FROM " + table + " WHERE " + Predicate(delete.Predicate);
                default:
                    throw new NotSupportedException(tree.GetType().Name);
            }
        }

        private static string Predicate(DbExpression expression)
        {
            switch (expression)
            {
                case DbAndExpression and:
                    return "(" + Predicate(and.Left) + " AND " + Predicate(and.Right) + ")";
                case DbComparisonExpression equals when equals.ExpressionKind == DbExpressionKind.Equals:
                    return Predicate(equals.Left) + " = " + Predicate(equals.Right);
                case DbPropertyExpression property:
                    return Quote(property.Property.Name);
                case DbConstantExpression constant:
                    return Literal(constant.Value);
                default:
                    throw new NotSupportedException(expression.ExpressionKind.ToString());
            }
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null:
                    return "NULL";
                case string s:
                    return "'" + s.Replace("'", "''") + "'";
                case bool b:
                    return b ? "1" : "0";
                case byte[] bytes:
                    return "X'" + BitConverter.ToString(bytes).Replace("-", "") + "'";
                case DateTime d:
                    return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
                case DateTimeOffset o:
                    return "'" + o.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture) + "'";
                case Guid g:
                    return "X'" + BitConverter.ToString(g.ToByteArray()).Replace("-", "") + "'";
                case TimeSpan t:
                    return "'" + t.ToString("c", CultureInfo.InvariantCulture) + "'";
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// SQLite has no schemas: "dbo.Table" is kept as "Table".
        /// </summary>
        private static string TableName(string name)
        {
            var dot = name.IndexOf('.');
            return dot >= 0 ? name.Substring(dot + 1) : name;
        }

        /// <summary>
        /// SQLite index names are per database, so the table name is put in front.
        /// </summary>
        private static string IndexName(string table, string index)
        {
            return TableName(table) + "_" + index;
        }

        private static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
