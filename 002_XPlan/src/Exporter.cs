/*
 * Base for exporters that write records from a database context, narrowed by a filter, to a file;
 * subclasses implement ExportToFile and update exportedCount.
 */
using XPlan.Filters;

namespace XPlan
{
    abstract class Exporter
    {
        public DatabaseContext db;
        public Filter filter;

        protected int exportedCount;
        public int ExportedCount
        {
            get => exportedCount;
        }

        public Exporter() { }

        public Exporter(DatabaseContext db, Filter filter)
        {
            this.db = db;
            this.filter = filter;
        }
        public abstract void ExportToFile(string filePath);
    }
}
