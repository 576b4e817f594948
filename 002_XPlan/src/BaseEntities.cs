/*
 * Entity Framework context for the XPlan database. It wraps the given connection string in an
 * EntityConnection, which the context owns and disposes. It exposes one DbSet per table for
 * sequences, tasks, task states and types, views, settings, tags and links.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;

namespace XPlan
{
    public class BaseEntities : DbContext
    {
        /// <summary>
        /// Initializes a new instance of the BaseEntities class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public BaseEntities(string connectionString)
            : base(new EntityConnection() { ConnectionString = connectionString }, true)
        {
        }
        /// <summary>
        /// Throwing here means the model must come from the mapping metadata named in the
        /// connection string; building it by Code First stops with this exception.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }

        #region DbSets

        public virtual DbSet<Sequences> Sequences { get; set; }
        public virtual DbSet<Tasks> Tasks { get; set; }
        public virtual DbSet<TaskStates> TaskStates { get; set; }
        public virtual DbSet<TaskTypes> TaskTypes { get; set; }
        public virtual DbSet<Views> Views { get; set; }
        public virtual DbSet<Settings> Settings { get; set; }
        public virtual DbSet<Tags> Tags { get; set; }
        public virtual DbSet<TaskTags> TaskTags { get; set; }
        public virtual DbSet<TaskLinks> TaskLinks { get; set; }

        #endregion

    }
}
