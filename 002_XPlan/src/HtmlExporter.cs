/*
 * Writes a file in two passes: XmlExporter first exports the filtered data as XML to a temporary
 * file next to the target path, and an XSLT stylesheet then transforms that file into the final
 * output.
 */
using System;
using System.IO;
using XPlan.Filters;
using System.Xml;
using System.Xml.Xsl;

namespace XPlan
{
    class HtmlExporter : Exporter
    {
        public string xsltFilePath;

        public HtmlExporter(DatabaseContext db, Filter filter, string xsltFilePath) : base(db, filter)
        {
            this.xsltFilePath = xsltFilePath;
        }

        public override void ExportToFile(string path)
        {
            if (db == null) throw new InvalidOperationException("Database not set.");
            if (String.IsNullOrEmpty(xsltFilePath)) throw new InvalidOperationException("Xsl stylesheet not set.");

            // The temporary file is the target path plus "_temp". Deleting it first clears any
            // leftover file, and File.Delete does nothing when the file does not exist.
            string tempPath = path + "_temp";
            File.Delete(tempPath);

            XmlExporter exporter = new XmlExporter(db, filter);
            exporter.db = db;
            exporter.filter = filter;

            exporter.ExportToFile(tempPath);

            exportedCount = exporter.ExportedCount;

            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(xsltFilePath);
            // Cloning the stylesheet's own output settings keeps its xsl:output choices, such as
            // method and encoding, while line breaks are written as character entities.
            XmlWriterSettings xmlFormat = transform.OutputSettings.Clone();
            xmlFormat.NewLineHandling = NewLineHandling.Entitize;
            XmlWriter xmlWriter = XmlWriter.Create(path, xmlFormat);
            transform.Transform(tempPath, xmlWriter);
            xmlWriter.Close();

            File.Delete(tempPath);
        }
    }
}
