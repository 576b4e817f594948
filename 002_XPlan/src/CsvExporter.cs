/*
 * Writes the database's work items to a UTF-16 CSV file: one header row, then one row for each
 * item that passes the optional filter. ExportToFile drives the run, resetting and updating
 * exportedCount. WriteHeader and WriteWorkItem each emit 20 columns, which must stay in the same
 * order. Text fields go through SafeString for quoting.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using XPlan.Filters;

namespace XPlan
{
    class CsvExporter : Exporter
    {
        /// <summary>
        /// Static, so it is shared by every instance. It separates columns and also joins the
        /// parent and tag lists, which then sit inside quoted fields.
        /// </summary>
        protected static char delimiter = ',';
        public CsvExporter(DatabaseContext db, Filter filter) : base(db, filter)
        {
        }

        public override void ExportToFile(string path)
        {
            using FileStream fs = File.Open(path, FileMode.Create);
            // Encoding.Unicode is UTF-16 little-endian. The Close call at the end flushes this
            // writer's buffer into the file.
            StreamWriter sw = new StreamWriter(fs, Encoding.Unicode);

            // Reset here so the count covers only this export run.
            exportedCount = 0;
            // Add header
            WriteHeader(sw);
            // Add all items
            foreach (var item in db.WorkItems)
            {
                // A null filter exports every item; otherwise Evaluate is called with null as its
                // second argument.
                if (filter == null || filter.Evaluate(item, null))
                {
                    WriteWorkItem(sw, item);
                    exportedCount++;
                }
            }
            sw.Close();
        }

        protected void WriteWorkItem(StreamWriter sw, XWorkItem t)
        {
            string csvLine = "";
            csvLine += t.Id.ToString() + delimiter;
            csvLine += t.Code + delimiter;
            csvLine += SafeString(t.ExternalCode) + delimiter;
            csvLine += SafeString(t.Type.Name) + delimiter;
            csvLine += SafeString(t.Title) + delimiter;
            csvLine += SafeString(t.Description) + delimiter;

            // Rounded to three decimals with the invariant culture, so the separator is always
            // '.', never a comma that would split the column. For example, 0.12345 becomes
            // "0.123", and a missing value leaves the field empty.
            csvLine += (t.Importance.HasValue ? Math.Round(t.Importance.Value, 3).ToString(CultureInfo.InvariantCulture) : "") + delimiter;
            csvLine += (t.Need.HasValue ? Math.Round(t.Need.Value, 3).ToString(CultureInfo.InvariantCulture) : "") + delimiter;
            csvLine += (t.Urgency.HasValue ? Math.Round(t.Urgency.Value, 3).ToString(CultureInfo.InvariantCulture) : "") + delimiter;
            csvLine += Math.Round(t.Priority, 3).ToString(CultureInfo.InvariantCulture) + delimiter;
            // Efforts are TimeSpans written as fractional days, so 36 hours becomes 1.5.
            csvLine += (t.EffortMin.HasValue ? Math.Round(t.EffortMin.Value.TotalDays, 3).ToString(CultureInfo.InvariantCulture) : "") + delimiter;
            csvLine += (t.EffortMax.HasValue ? Math.Round(t.EffortMax.Value.TotalDays, 3).ToString(CultureInfo.InvariantCulture) : "") + delimiter;

            csvLine += SafeString(t.State.Name) + delimiter;
            csvLine += t.State.Order.ToString() + delimiter;
            // In a custom format, '/' is replaced by the current culture's date separator.
            csvLine += (t.StartDate.HasValue ? t.StartDate.Value.ToString("yyyy/MM/dd") : "") + delimiter;
            csvLine += (t.EndDate.HasValue ? t.EndDate.Value.ToString("yyyy/MM/dd") : "") + delimiter;
            csvLine += (t.DueDate.HasValue ? t.DueDate.Value.ToString("yyyy/MM/dd") : "") + delimiter;
            csvLine += SafeString(t.GetParentsIdsString(delimiter.ToString())) + delimiter;
            csvLine += SafeString(t.GetParentsString(delimiter.ToString(), true)) + delimiter;
            csvLine += SafeString(t.GetTagsString(TagHighlight.All, delimiter.ToString(), true));

            sw.WriteLine(csvLine);
        }

        /// <summary>
        /// Null gives an empty, unquoted field. Otherwise the text is trimmed, embedded quotes are
        /// doubled, and the result is wrapped in quotes, so a "b" becomes "a ""b""". CR and LF
        /// become spaces so each record stays on one line.
        /// </summary>
        protected string SafeString(string s)
        {
            if (s == null) return "";

            var res = s.Trim();
            // In x-csv, " is escaped with another double quote "
            res = res.Replace("\"", "\"\"");
            // Wrap content with double quotes
            res = "\"" + res + "\"";
            // Replace new lines with space
            res = res.Replace('\r', ' ').Replace('\n', ' ');

            return res;
        }

        /// <summary>
        /// The "Name" column holds the item's Title.
        /// </summary>
        protected void WriteHeader(StreamWriter sw)
        {
            string h = "";
            h += "Id" + delimiter;
            h += "Code" + delimiter;
            h += "ExternalCode" + delimiter;
            h += "Type" + delimiter;
            h += "Name" + delimiter;
            h += "Description" + delimiter;

            h += "Importance" + delimiter;
            h += "Need" + delimiter;
            h += "Urgency" + delimiter;
            h += "Priority" + delimiter;
            h += "EffortMin" + delimiter;
            h += "EffortMax" + delimiter;

            h += "StateName" + delimiter;
            h += "StateOrder" + delimiter;
            h += "StartDate" + delimiter;
            h += "EndDate" + delimiter;
            h += "DueDate" + delimiter;
            h += "ParentIds" + delimiter;
            h += "Parents" + delimiter;
            h += "Tags";

            sw.WriteLine(h);
        }
    }
}
