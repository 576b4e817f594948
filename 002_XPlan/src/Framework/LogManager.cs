/*
 * Writes timestamped log lines to a daily file named logName-yyyyMMdd.log in the given directory,
 * skipping messages whose level is numerically above Level. The constructor checks the directory
 * and name, then deletes old log files. The first Log call opens the file, and each later call
 * reopens it if the date has changed, so a long-running process moves to a new file after
 * midnight. Every line is flushed at once, and the file is opened with read sharing so it can be
 * viewed while in use.
 */
using System;
using System.IO;

namespace Framework
{
    public class LogManager
    {
        /// <summary>
        /// A log file is deleted at construction when its creation time plus this many days falls
        /// before today.
        /// </summary>
        public const int MaxHistoricalDays = 30;
        /// <summary>
        /// After old files are removed, at most this many matching files are kept; any beyond that
        /// are deleted, oldest first.
        /// </summary>
        public const int MaxHistoricalCount = 30;
        private LogLevel level;
        private string logName;
        private string logDirectory;
        private string logFileName;
        private StreamWriter logFileStream;

        public LogManager(string logDirectory, string logName)
        {
            this.level = LogLevel.Standard;
            this.logName = logName;
            this.logDirectory = logDirectory;
            this.logFileName = "";
            this.logFileStream = null;

            if (string.IsNullOrEmpty(logDirectory) || !Directory.Exists(logDirectory))
                throw new ApplicationException("Invalid log directory.");

            if (string.IsNullOrEmpty(logName))
                throw new ApplicationException("Invalid log file name.");

            this.RemoveHistorical();
        }

        ~LogManager()
        {
            try
            {
                this.CloseLogFile();
            }
            catch
            {
            }
        }

        public LogLevel Level
        {
            get
            {
                return this.level;
            }
            set
            {
                this.level = value;
            }
        }

        /// <summary>
        /// Lower LogLevel values rank higher. A message is written when its level is numerically at
        /// or below Level, so a higher Level lets more messages through.
        /// </summary>
        public void Log(LogType type, int id, LogLevel level, string message)
        {
            if (level <= this.Level)
            {
                string line = this.MessageToLogLine(type, id, level, message);
                this.WriteLineToLogFile(line);
            }
        }

        /// <summary>
        /// The message is a string.Format pattern whose {0}, {1}… placeholders are filled from
        /// parameters, so a literal brace in it must be doubled.
        /// </summary>
        public void Log(LogType type, int id, LogLevel level, string message, params string[] parameters)
        {
            this.Log(type, id, level, string.Format(message, parameters));
        }

        /// <summary>
        /// A line is the timestamp to hundredths of a second, the id padded to four digits (7
        /// becomes "0007"), an indent, then the message with CR and LF replaced by spaces so each
        /// entry stays on one line.
        /// </summary>
        private string MessageToLogLine(LogType type, int id, LogLevel level, string message)
        {
            string line = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ff");
            line += " " + id.ToString().PadLeft(4, '0');

            // The indent is two spaces up to Essential, four up to Service, and six for anything
            // lower in rank.
            if (level <= LogLevel.Essential)
                line += "  ";
            else if (level <= LogLevel.Service)
                line += "    ";
            else
                line += "      ";

            line += message.Replace("\n", " ").Replace("\r", " ");

            return line;
        }

        private void WriteLineToLogFile(string line)
        {
            this.EnsureLogFileStream();

            this.logFileStream.WriteLine(line);
            this.logFileStream.Flush();
        }

        private void EnsureLogFileStream()
        {
            if (this.logFileStream == null)
                this.OpenLogFile();
            else
            {
                // The stored name is compared with today's name to detect a date change since the
                // file was opened.
                if (this.logFileName != this.GetLogFileName())
                {
                    this.CloseLogFile();
                    this.OpenLogFile();
                }
            }
        }

        private void OpenLogFile()
        {
            this.logFileName = this.GetLogFileName();
            // FileMode.Append creates the file or continues it, so a restart on the same day adds
            // to that day's log.
            this.logFileStream = new StreamWriter(File.Open(Path.Combine(this.logDirectory, this.logFileName), FileMode.Append, FileAccess.Write, FileShare.Read));
        }

        private void CloseLogFile()
        {
            try
            {
                this.logFileName = null;

                if (this.logFileStream != null)
                    this.logFileStream.Close();

                this.logFileStream = null;
            }
            catch
            {
            }
        }

        private string GetLogFileName()
        {
            return this.logName + "-" + DateTime.Now.ToString("yyyyMMdd") + ".log";
        }

        protected string GetLogFilesPattern()
        {
            // Each ? matches one character and stands for one of the eight digits in the date.
            return this.logName + "-????????.log";
        }

        protected void RemoveHistorical()
        {
            // Remove too old log files
            string[] files = Directory.GetFiles(this.logDirectory, this.GetLogFilesPattern());

            foreach (string file in files)
            {
                // A file's age is taken from its creation time, not from the date in its name.
                DateTime dateTime = Directory.GetCreationTime(file);

                dateTime = dateTime.AddDays(LogManager.MaxHistoricalDays);

                if (dateTime.Date < DateTime.Now.Date)
                    File.Delete(file);
            }

            // Remove the oldest if too many log files remain
            files = Directory.GetFiles(this.logDirectory, this.GetLogFilesPattern());

            // Names differ only in the yyyyMMdd part, so alphabetical order is date order. With 35
            // files, indices 30 to 34 after the reverse are the five oldest, and those are
            // deleted.
            Array.Sort(files, StringComparer.InvariantCultureIgnoreCase); // From oldest to newest
            Array.Reverse(files);                                         // From newest to oldest

            for (int n = LogManager.MaxHistoricalCount; n < files.Length; n++)
                File.Delete(files[n]); // Delete 1 oldest file at a time
        }
    }
}
