/*
 * Entity Framework context over a SQLite connection that exposes the work-item tables and hands
 * out random ids for new rows. It also has helpers for the newest edit date, the row count and
 * clearing every work item's touched flag.
 */
using System;
using System.Data.Entity;
using System.Data.SQLite;
using System.Linq;

namespace XPlan {

	public class DatabaseContext : DbContext {

		private Random idRandom = new Random();

		public DatabaseContext(string connectionString) : base(
			new SQLiteConnection() { ConnectionString = connectionString }, true
		) {
			// A null initializer stops Entity Framework from creating or checking the schema, so
			// the SQLite file must already hold the tables.
			Database.SetInitializer<DatabaseContext>(null);
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder) {
		}

		public int GetNewId() {
			// The upper bound is exclusive, so ids run from 1 to Int32.MaxValue - 1 and 0 is never
			// returned.
			return idRandom.Next(1, Int32.MaxValue);
		}

		public DbSet<XSequence> Sequences { get; set; }

		public DbSet<XSetting> Settings { get; set; }

		public DbSet<XView> Views { get; set; }

		public DbSet<XTag> Tags { get; set; }

		public DbSet<XWorkItemState> WorkItemStates { get; set; }

		public DbSet<XWorkItemType> WorkItemTypes { get; set; }

		public DbSet<XWorkItem> WorkItems { get; set; }

		public DbSet<XWorkItemLink> WorkItemLinks { get; set; }

		public DbSet<XWorkItemTagLink> WorkItemTagLinks { get; set; }

		public DateTime? GetMaxEditDate() {
			try {
				return GetTotalWorkItems() > 0 ? (DateTime?)WorkItems.Select(n => n.RecordEditDate).Max() : null;
			} catch (ArgumentNullException) {
				return null;
			}
		}

		public int GetTotalWorkItems() {
			return WorkItems.Count();
		}

		public void ResetTouched() {
			foreach (var wi in WorkItems)
				wi.touched = false;
		}

	}

}
