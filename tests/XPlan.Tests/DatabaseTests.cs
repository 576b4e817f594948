using System;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.IO;
using System.Xml;
using Xunit;

namespace XPlan.Tests
{
    public class DatabaseTests : IDisposable
    {
        readonly String folder = Directory.CreateTempSubdirectory("xplandb").FullName;

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        SQLiteConnection Open(String path)
        {
            var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = path }.ToString());
            connection.Open();
            return connection;
        }

        [Fact]
        public void ShippedPresetNeedsNoUpgrade()
        {
            String path = Path.Combine(folder, IOHelper.DefaultDatabaseName);
            File.Copy(Path.Combine(AppContext.BaseDirectory, IOHelper.PresetDatabaseName), path);

            using (SQLiteConnection connection = Open(path))
            {
                foreach (String column in new[] { "ColumnGrouping", "RowGrouping", "QuickFilter" })
                    Assert.True(DataHelper.HasColumn("Views", column, connection), column);
                foreach (String column in new[] { "Importance", "Need", "Urgency", "EffortMin", "EffortMax", "ChildrenEffortMin", "ChildrenEffortMax" })
                    Assert.True(DataHelper.IsColumnInteger("WorkItems", column, connection), column);
            }
        }

        [Fact]
        public void OldRealColumnIsNotInteger()
        {
            using (SQLiteConnection connection = Open(Path.Combine(folder, "old.db")))
            {
                new SQLiteCommand("CREATE TABLE WorkItems (Id INTEGER PRIMARY KEY, Importance REAL NULL, Need INTEGER NULL)", connection).ExecuteNonQuery();

                Assert.False(DataHelper.IsColumnInteger("WorkItems", "Importance", connection));
                Assert.True(DataHelper.IsColumnInteger("WorkItems", "Need", connection));
            }
        }

        [Fact]
        public void LegacyModelLoadsFromTheEmbeddedFiles()
        {
            var assembly = typeof(BaseEntities).Assembly;
            Func<String, XmlReader> read = name => XmlReader.Create(assembly.GetManifestResourceStream(name));

            var conceptual = new EdmItemCollection(new[] { read("Data.csdl") });
            var store = new StoreItemCollection(new[] { read("Data.ssdl") });
            var mapping = new StorageMappingItemCollection(conceptual, store, new[] { read("Data.msl") });

            Assert.Equal(9, conceptual.GetItems<EntityType>().Count);
            Assert.NotNull(mapping);
        }
    }
}
