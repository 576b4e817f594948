using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace XPlan {
  /// <summary>
  /// Interaction logic for SearchableListBox.xaml
  /// </summary>
  public partial class SearchableListBox: UserControl {

    /// <summary>
    /// Maps keys to display values. Only the values are searched and shown; each match carries its
    /// key in the button's Tag. Must be set before the first non-blank text arrives, because the
    /// search enumerates it.
    /// </summary>
    public IDictionary Values;
    /// <summary>
    /// Set just before the control writes input.Text itself, so the TextChanged from that write is
    /// swallowed instead of rebuilding the list and reopening the popup.
    /// </summary>
    private bool suppressNextChanged;

    public SearchableListBox(): base() {
      InitializeComponent(); popupList.IsOpen = false;
      input.TextChanged += Input_TextChanged;
      input.PreviewKeyDown += Input_PreviewKeyDown;
    }

    public string Text { get { return input.Text; } set { input.Text = value; } }

    void Input_PreviewKeyDown(object sender, KeyEventArgs e) {
      if (!popupList.IsOpen) return;
      if (list.Items.Count < 1) return;
      if (e.Key == Key.Down) { 
        // Clip keeps the index within 0..Count-1, so Down with no selection (-1) lands on 0. Page
        // keys step ten rows, e.g. PageDown from row 3 of 8 stops at 7.
        list.SelectedIndex = Common.MathEx.Clip(list.SelectedIndex+1, 0, list.Items.Count-1);
      }
      else if (e.Key == Key.Up) { 
        list.SelectedIndex = Common.MathEx.Clip(list.SelectedIndex - 1, 0, list.Items.Count-1);
      }
      else if (e.Key == Key.PageDown) { 
        list.SelectedIndex = Common.MathEx.Clip(list.SelectedIndex + 10, 0, list.Items.Count-1);
      }
      else if (e.Key == Key.PageUp) { 
        list.SelectedIndex = Common.MathEx.Clip(list.SelectedIndex - 10, 0, list.Items.Count-1);
      }
      else if (e.Key == Key.Enter) {
        suppressNextChanged = true;
        // Relies on every row being a Button built in Input_TextChanged and on a selection
        // existing; opening the popup selects row 0.
        input.Text = ((Button)list.SelectedItem).Content.ToString();

        popupList.IsOpen = false;

      }
      else if (e.Key == Key.Escape) {
        popupList.IsOpen = false;
      }
    }

    void Input_TextChanged(object sender, TextChangedEventArgs e) {
      if (suppressNextChanged) { suppressNextChanged = false; return; }
      if (input.Text.Trim().Length > 0) {
        list.Items.Clear();
        Button b;
        foreach (DictionaryEntry de in Values) {
          // Probably best in this case to check for 'contains', or especially with multiple languages
          if (de.Value.ToString().Contains(input.Text.Trim())) {
            b = new Button();
            b.BorderThickness = new Thickness(0);
            b.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
            b.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            b.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            b.Content = de.Value;
            b.PreviewMouseUp += B_PreviewMouseUp;
            b.Tag = de.Key;
            list.Items.Add(b);
          }
        }
        if (list.Items.Count > 0) {
          popupList.Width = input.Width;
          popupList.IsOpen = true;
          list.SelectedIndex = 0;
        }
        else popupList.IsOpen = false;
      }
      else popupList.IsOpen = false;

    }

    void B_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
      suppressNextChanged = true;
      input.Text = ((Button)sender).Content.ToString();
      popupList.IsOpen = false;
    }
  }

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
          // GetCommandLineArgs puts the program path first, so it is skipped. A bad argument is
          // collected rather than ending the loop, and all errors are shown in one message.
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
        errorMessage = errorMessage.TrimEnd('\n').TrimEnd('\r');
        Main.Prompt.ShowError(errorMessage);
      }
    }

    private void SetParameter(string parameter) {
      string p = parameter.Trim();
      if (p.StartsWith("//")) {
        return; // skip        
      }

      System.Text.RegularExpressions.Regex rdpp = new System.Text.RegularExpressions.Regex("[-/]databasepath[:=]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
      System.Text.RegularExpressions.Regex rlogl = new System.Text.RegularExpressions.Regex("[-/]loglevel[:=]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
      System.Text.RegularExpressions.Regex rhisu = new System.Text.RegularExpressions.Regex("[-/]historyurl[:=]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
      System.Text.RegularExpressions.Regex rnosp = new System.Text.RegularExpressions.Regex("[-/]nosplash", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
      System.Text.RegularExpressions.Regex rlabb = new System.Text.RegularExpressions.Regex("[-/]lab", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

      if (rdpp.IsMatch(parameter)) {
        // 14 is the length of a prefix such as "-databasepath:", so the rest is the path, made
        // full so that a bare file name has a folder. A bare prefix throws.
        if (p.Length > 14) {
          DatabasePath = System.IO.Path.GetFullPath(p.Substring(14));
        }
        else {
          throw new ApplicationException("Invalid 'databasepath' command line parameter.");
        }
      }
      else if (rlogl.IsMatch(parameter)) {
        // The "-loglevel:" prefix is 10 characters, so exactly one digit is accepted, e.g.
        // "-loglevel:3" gives level 3.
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
      else if (rhisu.IsMatch(parameter)) {
        if (p.Length > 12) {
          HistoryUrl = p.Substring(12);
        }
        else {
          throw new ApplicationException("Invalid 'historyurl' command line parameter.");
        }
      }
      else if (rnosp.IsMatch(parameter)) {
        NoSplash = true;
      }
      else if (rlabb.IsMatch(parameter)) {
        Lab = true;
      }
      else {
        throw new ApplicationException("Invalid command line parameter (" + parameter + ").");
      }
    }
  }

}
