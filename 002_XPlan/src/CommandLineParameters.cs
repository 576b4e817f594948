/*
 * Reads the process's command-line arguments into public fields. Init resets the fields and passes
 * every argument after the first to SetParameter. It collects the message of each exception
 * SetParameter throws and shows them all in one error prompt after the loop, so one bad argument
 * neither stops the rest from being read nor hides the other errors.
 */
using System;

namespace XPlan {
  public class CommandLineParameters {
    public string DatabasePath = "";
    public string HistoryUrl = "";
    public Framework.LogLevel LogLevel = Framework.LogLevel.Alarm;
    public bool NoSplash = false;
    public bool Lab = false;

    public void Init() {
      System.Collections.Specialized.StringCollection errorLog = new System.Collections.Specialized.StringCollection();
      string errorMessage = "";
      bool first = true;
      DatabasePath = "";
      HistoryUrl = "";
      NoSplash = false;
      LogLevel = Framework.LogLevel.Alarm;
      foreach (string parameter in Environment.GetCommandLineArgs()) {
        try {
          // The first entry from GetCommandLineArgs is the program itself, so only the entries
          // after it are parsed.
          if (!first) SetParameter(parameter); else first = false;
        }
        catch (Exception x) {
          errorLog.Add(x.Message);
        }
      }

      if (errorLog.Count > 0) {
        foreach (string message in errorLog) {
          errorMessage = errorMessage + message + "\r\n";
        }
        // Removes the trailing line break, so two messages "a" and "b" become "a\r\nb".
        errorMessage = errorMessage.TrimEnd('\n').TrimEnd('\r');
        Main.Prompt.ShowError(errorMessage);
      }
    }

    private void SetParameter(string parameter) {
      string p = parameter.Trim();
      if (p.StartsWith("//")) {
        return; // skip        
      }

      System.Text.RegularExpressions.Regex regexDatabasePath = new System.Text.RegularExpressions.Regex("[-/]databasepath[:=]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
      System.Text.RegularExpressions.Regex regexLogLevel = new System.Text.RegularExpressions.Regex("[-/]loglevel[:=]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
      System.Text.RegularExpressions.Regex regexHistoryUrl = new System.Text.RegularExpressions.Regex("[-/]historyurl[:=]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
      System.Text.RegularExpressions.Regex regexNoSplash = new System.Text.RegularExpressions.Regex("[-/]nosplash", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
      System.Text.RegularExpressions.Regex regexLab = new System.Text.RegularExpressions.Regex("[-/]lab", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

      // The patterns are not anchored and are tested against the untrimmed argument, in this
      // order, so the first pattern found anywhere in it decides. Each value is then cut from the
      // trimmed text at a fixed prefix length.
      if (regexDatabasePath.IsMatch(parameter)) {
        // 14 is the length of a prefix such as "-databasepath:", so the rest is the path, made
        // full so that a bare file name has a folder. A bare prefix throws.
        if (p.Length > 14) {
          DatabasePath = System.IO.Path.GetFullPath(p.Substring(14));
        }
        else {
          throw new ApplicationException("Invalid 'databasepath' command line parameter.");
        }
      }
      else if (regexLogLevel.IsMatch(parameter)) {
        // "-loglevel:" is 10 characters, so a length of 11 allows exactly one character after it,
        // and that character must parse as an integer: "-loglevel:3" sets level 3, while
        // "-loglevel:12" throws.
        if (p.Length == 11) {
          int log;
          if (!Int32.TryParse(p.Substring(10), out log)) { 
            throw new ApplicationException("Invalid 'loglevel' command line parameter.");
          }

          LogLevel = (Framework.LogLevel)Int32.Parse(p.Substring(10));
        }
        else {
          throw new ApplicationException("Invalid 'loglevel' command line parameter.");
        }
      }
      else if (regexHistoryUrl.IsMatch(parameter)) {
        // 12 is the length of "-historyurl:". The rest is kept as given, with no check that it is
        // a URL.
        if (p.Length > 12) {
          HistoryUrl = p.Substring(12);
        }
        else {
          throw new ApplicationException("Invalid 'historyurl' command line parameter.");
        }
      }
      else if (regexNoSplash.IsMatch(parameter)) {
        NoSplash = true;
      }
      else if (regexLab.IsMatch(parameter)) {
        Lab = true;
      }
      else {
        // An argument that matches no pattern is reported with its own text in the message.
        throw new ApplicationException("Invalid command line parameter (" + parameter + ").");
      }
    }
  }
}
