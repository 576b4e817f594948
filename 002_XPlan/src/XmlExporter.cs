/*
 * Writes the database's work items as a UTF-16 XML document, optionally headed by a stylesheet
 * processing instruction. ExportToFile creates or truncates the target file and passes it to
 * ExportToStream. ExportToStream writes the prologue and a WorkItems root element, then writes
 * each work item that passes the filter and counts it in exportedCount. WriteWorkItem builds one
 * item's text from GetElement lines, with text values escaped by SafeString.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using XPlan.Filters;

namespace XPlan
{
    class XmlExporter : Exporter
    {
        protected static string indent = "\t";

        public XmlStyleSheetType StylesheetType;
        public string Stylesheet;

        public XmlExporter(DatabaseContext db, Filter filter)
            : base(db, filter)
        {
        }

        public XmlExporter(DatabaseContext db, Filter filter, XmlStyleSheetType stylesheetType, string stylesheet)
            : base(db, filter)
        {
            this.StylesheetType = stylesheetType;
            this.Stylesheet = stylesheet;
        }

        public override void ExportToFile(string path)
        {
            // Only this entry point checks db, so a missing database fails before the file is
            // created or truncated.
            if (db == null)
                throw new InvalidOperationException("Database not set.");

            using System.IO.Stream outputStream = File.Open(path, FileMode.Create);
            ExportToStream(outputStream);
            outputStream.Close();
        }

        public void ExportToStream(Stream stream)
        {
            // Encoding.Unicode writes UTF-16, which matches the encoding declared in the prologue.
            // Closing this writer at the end also closes the stream it wraps.
            StreamWriter sw = new StreamWriter(stream, Encoding.Unicode);

            // Reset on every call so the count reflects only the items written by this export.
            exportedCount = 0;

            WritePrologue(sw, StylesheetType, Stylesheet);

            sw.WriteLine("<WorkItems>");

            foreach (XWorkItem t in db.WorkItems)
            {
                // A null filter exports every work item; otherwise Evaluate is called with null as
                // its second argument.
                if ((filter == null) || filter.Evaluate(t, null))
                {
                    WriteWorkItem(sw, t);
                    exportedCount++;
                }
            }
            sw.WriteLine("</WorkItems>");
            
            sw.Close();
        }

        protected void WriteWorkItem(StreamWriter sw, XWorkItem t)
        {
            string output = "";

            output += indent + "<WorkItem>\n";
            output += this.GetElement("Id", t.Id.ToString()) + "\n";
            output += this.GetElement("Code", SafeString(t.Code)) + "\n";
            output += this.GetElement("ExternalCode", SafeString(t.ExternalCode)) + "\n";
            output += this.GetElement("Type", SafeString(t.Type.Name)) + "\n";
            output += this.GetElement("Title", SafeString(t.Title)) + "\n";
            output += this.GetElement("Description", SafeString(t.Description)) + "\n";
            // Values are rounded to three decimals with the invariant culture, so the separator is
            // always '.', e.g. 2.34567 becomes "2.346". A missing value yields an empty element.
            output += this.GetElement("Importance", t.Importance.HasValue ? Math.Round(t.Importance.Value, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) : "") + "\n";
            output += this.GetElement("Need", t.Need.HasValue ? Math.Round(t.Need.Value, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) : "") + "\n";
            output += this.GetElement("Urgency", t.Urgency.HasValue ? Math.Round(t.Urgency.Value, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) : "") + "\n";
            output += this.GetElement("Priority", Math.Round(t.Priority, 3).ToString(System.Globalization.CultureInfo.InvariantCulture)) + "\n";
            // Efforts are written as fractional days, e.g. a 36-hour effort becomes "1.5".
            output += this.GetElement("EffortMin", t.EffortMin.HasValue ? Math.Round(t.EffortMin.Value.TotalDays, 3).ToString(CultureInfo.InvariantCulture) : "") + "\n";
            output += this.GetElement("EffortMax", t.EffortMax.HasValue ? Math.Round(t.EffortMax.Value.TotalDays, 3).ToString(CultureInfo.InvariantCulture) : "") + "\n";
            output += this.GetElement("StateName", SafeString(t.State.Name)) + "\n";
            output += this.GetElement("StateOrder", t.State.Order.ToString()) + "\n";
            output += this.GetElement("StartDate", t.StartDate.HasValue ? t.StartDate.Value.ToString("yyyy-MM-dd") : "") + "\n";
            output += this.GetElement("EndDate", t.EndDate.HasValue ? t.EndDate.Value.ToString("yyyy-MM-dd") : "") + "\n";
            output += this.GetElement("DueDate", t.DueDate.HasValue ? t.DueDate.Value.ToString("yyyy-MM-dd") : "") + "\n";
            output += this.GetElement("ParentIds", SafeString(t.GetParentsIdsString(", "))) + "\n";
            output += this.GetElement("Parents", SafeString(t.GetParentsString(", ", true))) + "\n";
            output += this.GetElement("Tags", SafeString(t.GetTagsString(TagHighlight.All, ", ", true))) + "\n";
            // No trailing newline is added because WriteLine supplies the line terminator.
            output += indent + "</WorkItem>";

            sw.WriteLine(output);
        }

        protected string GetElement(string name, string value)
        {
            // Nothing is escaped here; callers pass text values through SafeString first.
            return indent + indent + "<" + name + ">" + value + "</" + name + ">";
        }


        protected string SafeString(string s)
        {
            if (s == null)
                return "";
            // The '&' is replaced first so that entities produced by the later replacements are
            // not escaped again, e.g. "a<b" becomes "a&lt;b". The value is also trimmed, and CRLF
            // and lone CR are turned into LF.
            return s.Trim().Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;").Replace("%", "&#0037;")
                .Replace("'", "&apos;").Replace("’", "&#8217;").Replace("\"", "&quot;").Replace("\r\n", "\n").Replace("\r", "\n");
        }

        protected void WritePrologue(StreamWriter sw, XmlStyleSheetType stylesheetType, string stylesheet)
        {
            String output = "";

            output += "<?xml version=\"1.0\" encoding=\"UTF-16\"?>";
            // The processing instruction is written only when the type is not None and a
            // stylesheet is given. Xslt maps to text/xsl and any other type maps to text/css, with
            // the href inserted unescaped.
            if (!((stylesheetType == XmlStyleSheetType.None) || (String.IsNullOrEmpty(stylesheet))))
            {
                if (stylesheetType == XmlStyleSheetType.Xslt)
                    output += "\n<?xml-stylesheet type=\"text/xsl\" href=\"" + stylesheet + "\"?>";
                else
                    output += "\n<?xml-stylesheet type=\"text/css\" href=\"" + stylesheet + "\"?>";
            }

            sw.WriteLine(output);
        }

    }
}
