/*
 * Runs MigrationUpdater.UpdateAuthDatabase inside a Part011Env, which gives each test an empty
 * config folder and resets WebFactory. It then opens the resulting SQLite file directly to check
 * the migration history and tables. One test starts from no file and also checks offline login,
 * and the other starts from a file with no migration history.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync;
using Xunit;
using Updater = FecpakG2DataSync.MigrationUpdater.MigrationUpdater;

namespace Enterprise.Tests.Part011
{
    [Collection("Part011")]
    public class MigrationUpdaterTests
    {
        /// <summary>
        /// Opens its own connection for each call and reads column 0 with GetString, so the query
        /// must select one text column.
        /// </summary>
        private static List<string> Read(string file, string sql)
        {
            var rows = new List<string>();
            using (var connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    using (var reader = command.ExecuteReader())
                        while (reader.Read()) rows.Add(reader.GetString(0));
                }
            }
            return rows;
        }

        [Fact]
        public void UpdateAuthDatabase_AppliesTheExplicitMigrationsThenTheModel_AndOfflineLoginWorks()
        {
            using (new Part011Env())
            {
                Updater.UpdateAuthDatabase();

                var migrations = Read(AuthHelper.DbFile, "SELECT MigrationId FROM __MigrationHistory ORDER BY MigrationId");
                // The first three rows are the explicit migrations in id order. A fourth row must
                // also exist, but its id is not pinned.
                Assert.Equal(new[] { "201807152238404_initial", "201807152254149_v3.2.2", "202202160318414_V3.6.0" }, migrations.GetRange(0, 3));
                Assert.Equal(4, migrations.Count);
                Assert.Contains("ClientID", Read(AuthHelper.DbFile, "SELECT name FROM pragma_table_info('ClientAuths')"));

                ClientSyncData.Instance.StoreClientAuth("secret", new ClientAuth { ClientID = 42, Username = "farmer@example.org", ClientName = "Farmer" });

                // The lookup matches a user name given in different case, a wrong password gives
                // null, and the stored record has been given a TGID that starts with C.
                var auth = ClientSyncData.Instance.ReturnClientAuth("Farmer@Example.org", "secret");
                Assert.Equal(42, auth.ClientID);
                Assert.StartsWith("C", auth.TGID);
                Assert.Null(ClientSyncData.Instance.ReturnClientAuth("farmer@example.org", "wrong"));
            }
        }

        [Fact]
        public void UpdateAuthDatabase_RebuildsAnAuthDatabaseThatLacksTheInitialMigration()
        {
            using (new Part011Env())
            {
                // The auth file is made by hand with one unrelated table and no migration history.
                Directory.CreateDirectory(AuthHelper.DbDirectory);
                using (var connection = new SQLiteConnection("Data Source=" + AuthHelper.DbFile))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "CREATE TABLE OldLogins (Id integer)";
                        command.ExecuteNonQuery();
                    }
                }

                Updater.UpdateAuthDatabase();

                var tables = Read(AuthHelper.DbFile, "SELECT name FROM sqlite_master WHERE type = 'table'");
                // The old table is gone, so the updater rebuilt the file instead of migrating on
                // top of its contents.
                Assert.DoesNotContain("OldLogins", tables);
                Assert.Contains("ClientAuths", tables);
            }
        }
    }
}
