/*
 * Resolves the folders and file paths the program uses: the executable folder, which holds the
 * preset database, a per-user data folder under local application data, and a log subfolder inside
 * that data folder. Folders are created only on request. The one exception is the log path, which
 * always creates the data folder first.
 */
using System;
using System.IO;
using System.Reflection;

namespace XPlan
{
    public class IOHelper
    {

        public const string DataFolderName = "XPlan";
        public const string LogSubfolderName = "Log";

        public const string LogFilePrefix = "xplan";
        public const string DefaultDatabaseName = "Data.db";
        public const string PresetDatabaseName = "PresetData.db";


        public static string GetAppDirectory()
        {
            // Uses the location of the running assembly, which is the folder that holds the
            // program binary.
            return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string GetDataDirectory(bool create = false)
        {
            string path = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    DataFolderName);
            if (create)
                Directory.CreateDirectory(path);
            return path;
        }

        public static string GetLogDirectory(bool create = false)
        {
            // The data folder is requested with create true whatever the argument, so the parent
            // exists before the log folder is created below.
            string path = System.IO.Path.Combine(GetDataDirectory(create: true), LogSubfolderName);
                
            if (create)
                Directory.CreateDirectory(path);
            return path;
        }

        public static string GetPresetDatabasePath()
        {
            return System.IO.Path.Combine(GetAppDirectory(), PresetDatabaseName);
        }

        public static string GetDatabaseDirectory()
        {
            // Derived from the current database path, not from GetDataDirectory.
            return System.IO.Path.GetDirectoryName(Main.GetDatabasePath());
        }

    }
}
