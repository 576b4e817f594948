/*
 * A text box with a suggestion popup: each text change rebuilds the popup list from Values,
 * keeping entries whose value text contains the trimmed input, as one borderless button per match.
 * Arrow and page keys move the selection while the popup is open, and Enter or a mouse click
 * copies the chosen text into the box and closes the popup. The suppressNextChanged flag skips the
 * TextChanged raised by that copy, so choosing an entry does not refilter and reopen the list.
 */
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
    /// Entries to suggest, each button keeping the key in its Tag and showing the value. This must
    /// be set before non-blank text is typed, because the filter enumerates it.
    /// </summary>
    public IDictionary Values;
    private bool suppressNextChanged;

    public SearchableListBox(): base() {
      InitializeComponent(); popupList.IsOpen = false;
      input.TextChanged += Input_TextChanged;
      input.PreviewKeyDown += Input_PreviewKeyDown;
    }

    public string Text { get { return input.Text; } set { input.Text = value; } }

    /// <summary>
    /// Acts only while the popup is open with items; Up and Down step by one and PageUp and
    /// PageDown by ten, each passed through Clip with bounds 0 and the last index.
    /// </summary>
    void Input_PreviewKeyDown(object sender, KeyEventArgs e) {
      if (!popupList.IsOpen) return;
      if (list.Items.Count < 1) return;
      if (e.Key == Key.Down) { 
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
        input.Text = ((Button)list.SelectedItem).Content.ToString();

        popupList.IsOpen = false;

      }
      else if (e.Key == Key.Escape) {
        popupList.IsOpen = false;
      }
    }

    void Input_TextChanged(object sender, TextChangedEventArgs e) {
      if (suppressNextChanged) { suppressNextChanged = false; return; }
      // Blank or whitespace-only text closes the popup without searching; the match uses
      // string.Contains, which compares case-sensitively.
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
            b.PreviewMouseUp += Button_PreviewMouseUp;
            b.Tag = de.Key;
            list.Items.Add(b);
          }
        }
        if (list.Items.Count > 0) {
          // The popup takes the input's width and opens with the first match selected, so pressing
          // Enter at once picks it.
          popupList.Width = input.Width;
          popupList.IsOpen = true;
          list.SelectedIndex = 0;
        }
        else popupList.IsOpen = false;
      }
      else popupList.IsOpen = false;

    }

    void Button_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
      suppressNextChanged = true;
      input.Text = ((Button)sender).Content.ToString();
      popupList.IsOpen = false;
    }
  }
}
