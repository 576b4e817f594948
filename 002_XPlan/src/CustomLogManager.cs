// # Custom log

using System;
using Framework;

namespace XPlan
{
    /// <summary>
    /// Custom logging system class.
    /// </summary>
    public class CustomLogManager : Framework.LogManager
    {
        /// <summary>
        /// Constructor, send to base class logging path directory and main executable name
        /// </summary>
        public CustomLogManager(string logDirectory, string logName) : base(logDirectory, logName)
        {
        }

        /// <summary>
        /// Log the specified critical exception.
        /// </summary>
        public void LogCriticalException(Exception ex, int id = 0)
        {
            // Only the direct inner exception is written, and before the outer one, so the cause
            // comes ahead of its wrapper. A null ex throws here.
            if (ex.InnerException != null)
                Main.Log.Log(LogType.Error, 0, LogLevel.Critical, ex.InnerException.GetType().Name + " - " + ex.InnerException.Message);

            Main.Log.Log(LogType.Error, 0, LogLevel.Critical, ex.GetType().Name + " - " + ex.Message);

            // print more detailed info if in debug mode
            if (!string.IsNullOrEmpty(ex.Source))
                Main.Log.Log(LogType.Info, 0, LogLevel.Debug, "Exception source: " + ex.Source);

            // An exception that was created but never thrown has no stack trace, so this entry is
            // skipped for it.
            if (!string.IsNullOrEmpty(ex.StackTrace))
                Main.Log.Log(LogType.Info, 0, LogLevel.Debug, "Exception stack trace: " + ex.StackTrace);
        }

        /// <summary>
        /// Log the specified begin of process.
        /// </summary>
        public void LogBegin(LogLevel level, string message)
        {
            // Begin, step and end differ only by codes 103, 104 and 105. Keep them distinct so the
            // three kinds of entry can be told apart.
            Main.Log.Log(LogType.Info, 103, level, message);
        }

        /// <summary>
        /// Log the specified step of process.
        /// </summary>
        public void LogStep(LogLevel level, string message)
        {
            Main.Log.Log(LogType.Info, 104, level, message);
        }

        /// <summary>
        /// Log the specified end of process.
        /// </summary>
        public void LogEnd(LogLevel level, string message)
        {
            Main.Log.Log(LogType.Info, 105, level, message);
        }
    }
}
