using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace XPlan {

	/// <summary>
	/// Registers the ADO.NET providers with Entity Framework in code, since no config file lists
	/// them: SQLite for DatabaseContext, SqlClient for the legacy BaseEntities import. Entity
	/// Framework finds this class in the contexts' assembly.
	/// </summary>
	public class DatabaseConfiguration : DbConfiguration {

		public DatabaseConfiguration() {
			SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
			SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
			SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
			SetProviderFactory("System.Data.SqlClient", SqlClientFactory.Instance);
			SetProviderServices("System.Data.SqlClient", SqlProviderServices.Instance);
		}

	}

}
