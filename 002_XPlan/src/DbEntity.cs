/*
 * Base class for stored entities, with an Id that the database never generates and one
 * DatabaseContext shared by all instances. SetDb must be called before SetNewId or Db is used.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace XPlan {
	public abstract class DbEntity : IDbEntity {

		private static DatabaseContext db;

		[DatabaseGenerated(DatabaseGeneratedOption.None)]
		[Key]
		public int Id { get; set; }

		public static void SetDb(DatabaseContext dbPar) {
			db = dbPar;
		}

		public void SetNewId() {
			Id = db.GetNewId();
		}

		protected static DatabaseContext Db {
			get {
				if (db == null)
					throw new NullReferenceException(
						"Default database reference is missing.");

				return db;
			}
		}
	}
}
