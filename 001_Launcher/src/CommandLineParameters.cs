/*
 * Reads the command line into four public settings: a file path, a start delay in milliseconds, a
 * process name to wait for and a wait timeout in milliseconds. Load passes every argument after
 * the first to SetParameter and collects the message of each rejected one instead of stopping. All
 * bad arguments are then reported together in one FormatException, one line per error. A field
 * keeps its initial value when its switch is absent.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace Launcher
{
    public class CommandLineParameters
    {
        public String FilePath = "";
        public Int32 Delay = 0;
        public Int32 AwaitTimeout = 5000;
        public String Await = "";

        public void Load()
        {
            var errorList = new StringCollection();
            String errorListText = "";

            // GetCommandLineArgs puts the program itself at index 0, so the counter skips that
            // element and only later arguments are parsed.
            int argCount = 0;
            foreach (String argument in Environment.GetCommandLineArgs())
            {
                try
                {
                    if (argCount > 0)
                    { SetParameter(argument); }
                    argCount++;
                }
                catch (Exception exception)
                { errorList.Add(exception.Message); }
            }

            if (errorList.Count > 0)
            {
                foreach (String error in errorList)
                {
                    errorListText += error;
                    errorListText += "\r\n";
                }
                // Strips the separator left after the last message, so the text ends with the
                // final error.
                errorListText = errorListText.TrimEnd('\n').TrimEnd('\r');
                throw (new FormatException(errorListText));
            }
        }

        void SetParameter(String parameter)
        {
            String trimmedParameter;
            String propertyName = "";

            Regex regexFilePath, regexDelay, regexAwait, regexAwaitTimeout;

            trimmedParameter = parameter.Trim();

            /* régi VB6-os kommentezési módszer kezelése */
            if (trimmedParameter.StartsWith("//"))
                return;

            // Each pattern takes a leading - or / and then : or = after the name, ignoring case,
            // as in -Delay:500 or /delay=500.
            regexFilePath = new Regex("[-/]path[:=]",RegexOptions.IgnoreCase);
            regexDelay = new Regex("[-/]delay[:=]", RegexOptions.IgnoreCase);
            regexAwait = new Regex("[-/]await[:=]", RegexOptions.IgnoreCase);
            regexAwaitTimeout = new Regex("[-/]awaittimeout[:=]", RegexOptions.IgnoreCase);

            try
            {
                if (regexFilePath.IsMatch(parameter))
                {
                    propertyName = "path";
                    // The value is what follows the fixed prefix length in the trimmed argument,
                    // so a switch with nothing after it is rejected.
                    if (trimmedParameter.Length <= 6)
                    { throw (new FormatException()); }
                    FilePath = trimmedParameter.Substring(6);
                    return;
                }

                if (regexDelay.IsMatch(parameter))
                {
                    propertyName = "delay";
                    if (trimmedParameter.Length <= 7)
                    { throw (new FormatException()); }
                    Delay = Int32.Parse(trimmedParameter.Substring(7));
                    return;
                }

                if (regexAwait.IsMatch(parameter))
                {
                    propertyName = "await";
                    if (trimmedParameter.Length <= 7)
                    { throw (new FormatException()); }
                    Await = trimmedParameter.Substring(7);
                    return;
                }

                if (regexAwaitTimeout.IsMatch(parameter))
                {
                    propertyName = "awaittimeout";
                    // 14 is the length of a prefix such as /awaittimeout=, so /awaittimeout=2000
                    // yields 2000.
                    if (trimmedParameter.Length <= 14)
                    { throw (new FormatException()); }
                    AwaitTimeout = Int32.Parse(trimmedParameter.Substring(14));
                    return;
                }
                throw (new FormatException());
            }
            catch (Exception)
            {
                // Any failure here, including Int32.Parse on a non-numeric value, becomes one
                // message naming the matched switch, or the whole argument when no switch matched.
                throw (new ApplicationException("Invalid command line parameter (" + (String.IsNullOrEmpty(propertyName) ? parameter : propertyName) + ")."));
            }

        }
    }
}
