/*
 * Wraps an editable drop-down list as a type-to-filter picker over a dictionary of values and
 * their captions, which callers fill through Add. Each key release re-runs a case-insensitive
 * substring filter on the captions and opens or closes the drop-down to match. Pressing Return
 * raises Selected, and callers then read SelectedValue to get the chosen key.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows;
using System.Globalization;

namespace XPlan
{
    public partial class IntelliBox : UserControl
    {
        public event EventHandler Selected;

        /// <summary>
        /// Keys become the selected values and captions become the shown text, so keys must be
        /// unique.
        /// </summary>
        System.Collections.Generic.Dictionary<object, string> values = new System.Collections.Generic.Dictionary<object, string>();

        public IntelliBox()
        {
            InitializeComponent();
            // The final true lets Input_KeyUp still run even though Input_PreviewKeyUp marks every
            // key release as handled.
            this.input.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(Input_KeyUp), true);
            this.input.PreviewKeyUp += Input_PreviewKeyUp;
            input.DisplayMemberPath = "Value";
            input.SelectedValuePath = "Key";
            input.ItemsSource = values;
            input.Items.Filter = Filter;
            input.Items.IsLiveFiltering = true;
        }

        private void Input_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        public void Add(object value, string caption)
        {
            // Adding a key that is already present throws, since Dictionary.Add rejects
            // duplicates.
            values.Add(value, caption);
        }

        private void Input_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                input.IsDropDownOpen = false;
                return;
            }
            else if (e.Key == Key.Down)
            {
                if (input.Items.Count > 0)
                {
                    input.IsDropDownOpen = true;
                }
                return;
            }else
            if (e.Key == Key.Return)
            {
                Selected?.Invoke(this, new EventArgs());
                return;
            }
            // Navigation keys leave the filter and the drop-down state as they are.
            if (e.Key == Key.Up || e.Key == Key.PageUp || e.Key == Key.PageDown) //do not change
            {
            }
            else if (input.Text.Trim().Length > 0)
            {
                CollectionViewSource.GetDefaultView(input.ItemsSource).Refresh();

                if (e.Key != Key.Return && input.Items.Count > 0)
                {
                    input.IsDropDownOpen = true;
                }
                else
                {
                    input.IsDropDownOpen = false;
                }

                // Placing the caret at the end of the text means the next keystroke appends to it
                // instead of replacing it.
                TextBox textBox = (TextBox)input.Template.FindName("PART_EditableTextBox", input);
                textBox.Select(textBox.Text.Length, 0);
            }
            else
            {
                input.IsDropDownOpen = false;
            }
        }

        private bool Filter(object obj)
        {
            KeyValuePair<object, string> kv = (KeyValuePair<object, string>)obj;

            // Culture-aware and case-insensitive, so typing "ber" matches the caption "Berlin",
            // whose match starts at index 0.
            if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(kv.Value, input.Text, CompareOptions.IgnoreCase) >= 0)
            {
                return true;
            }
            return false;
        }

        public string Text
        {
            get { return input.Text; }
            set { input.Text = value; }
        }

        public object SelectedValue
        {
            get { return input.SelectedValue; }
            set { input.SelectedValue = value; }
        }
    }
}
