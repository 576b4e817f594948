/*
 * Checks database upgrades and the legacy model. One test upgrades two files: a copy of the
 * shipped preset database and a hand-made file with the old schema. It then inspects the columns
 * of both files and the converted values in the old one. The other test loads the legacy Entity
 * Framework model from resources embedded in the planner's assembly.
 */
using System;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace XPlan.Tests
{
    public class DatabaseTests : IDisposable
    {
        readonly String folder = Directory.CreateTempSubdirectory("xplandb").FullName;

        public void Dispose()
        {
            // Pooled SQLite connections can keep the database files open, so the pools are cleared
            // before the folder is deleted.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        SQLiteConnection Open(String path)
        {
            var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = path }.ToString());
            connection.Open();
            return connection;
        }

        class UpgradingManager : DatabaseManager
        {
            public void Upgrade(String path)
            {
                // Db and Upgrade come from DatabaseManager. The context is built on the given file
                // so that the upgrade runs against it. The context is disposed afterwards so the
                // file is not held open.
                Db = new DatabaseContext(new SQLiteConnectionStringBuilder { DataSource = path }.ToString());
                Upgrade();
                Db.Dispose();
            }
        }

        [Fact]
        public void UpgradeLeavesThePresetAndConvertsAnOldFile()
        {
            String preset = Path.Combine(folder, "preset.db");
            File.Copy(Path.Combine(AppContext.BaseDirectory, IOHelper.PresetDatabaseName), preset);
            String old = Path.Combine(folder, "old.db");
            using (SQLiteConnection connection = Open(old))
            {
                // Builds the old schema: Views without the grouping and quick-filter columns, and
                // WorkItems with its seven numeric columns stored as REAL.
                new SQLiteCommand("CREATE TABLE Views (Id INTEGER PRIMARY KEY, Name TEXT(64) NOT NULL, Filter TEXT(1024) NULL)", connection).ExecuteNonQuery();
                new SQLiteCommand("CREATE TABLE WorkItems (Id INTEGER PRIMARY KEY, Importance REAL NULL, Need REAL NULL, Urgency REAL NULL, "
                    + "EffortMin REAL NULL, EffortMax REAL NULL, ChildrenEffortMin REAL NULL, ChildrenEffortMax REAL NULL)", connection).ExecuteNonQuery();
                new SQLiteCommand("INSERT INTO WorkItems VALUES (1, 0.75, 2, 3.5, 1.5, 2, 0.5, NULL)", connection).ExecuteNonQuery();
            }

            new UpgradingManager().Upgrade(preset);
            new UpgradingManager().Upgrade(old);

            foreach (String path in new[] { preset, old })
                using (SQLiteConnection connection = Open(path))
                {
                    foreach (String column in new[] { "ColumnGrouping", "RowGrouping", "QuickFilter" })
                        Assert.True(DataHelper.HasColumn("Views", column, connection), column);
                    foreach (String column in new[] { "Importance", "Need", "Urgency", "EffortMin", "EffortMax", "ChildrenEffortMin", "ChildrenEffortMax" })
                        Assert.True(DataHelper.IsColumnInteger("WorkItems", column, connection), column);
                    // Only the converted old file keeps a column named Old_Importance. The preset
                    // comes through without one.
                    Assert.Equal(path == old, DataHelper.HasColumn("WorkItems", "Old_Importance", connection));
                    // The checks leave no open statement behind that would lock the tables.
                    new SQLiteCommand("DROP TABLE Views", connection).ExecuteNonQuery();
                }
            using (SQLiteConnection connection = Open(old))
            {
                var reader = new SQLiteCommand("SELECT Importance, Need, Urgency, EffortMin, EffortMax, ChildrenEffortMin, ChildrenEffortMax FROM WorkItems", connection).ExecuteReader();
                Assert.True(reader.Read());
                // The row shows the conversion. Importance, Need and Urgency are multiplied by 10
                // and the fraction is dropped (0.75 becomes 7, 2 becomes 20, 3.5 becomes 35). The
                // effort columns are multiplied by 480 (1.5 becomes 720, 2 becomes 960, 0.5
                // becomes 240). NULL stays NULL.
                Assert.Equal(new Object[] { 7L, 20L, 35L, 720L, 960L, 240L, DBNull.Value },
                    new[] { 0, 1, 2, 3, 4, 5, 6 }.Select(i => reader.GetValue(i)).ToArray());
                reader.Close();
            }
        }

        [Fact]
        public void LegacyModelLoadsFromTheEmbeddedFiles()
        {
            var assembly = typeof(BaseEntities).Assembly;
            Func<String, XmlReader> read = name => XmlReader.Create(assembly.GetManifestResourceStream(name));

            var conceptual = new EdmItemCollection(new[] { read("Data.csdl") });
            var store = new StoreItemCollection(new[] { read("Data.ssdl") });
            // Building the mapping collection checks the mapping against both the conceptual model
            // and the storage model, so mismatched resources throw here.
            var mapping = new StorageMappingItemCollection(conceptual, store, new[] { read("Data.msl") });

            Assert.Equal(9, conceptual.GetItems<EntityType>().Count);
            Assert.NotNull(mapping);
        }
    }
}
