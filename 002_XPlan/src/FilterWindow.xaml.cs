/*
 * Dialog for editing a filter. Each Changed event from the filter panel and each toggle of the all
 * box rebuilds the syntax preview text. Callers seed the dialog with SetFilter, show it, and read
 * GetFilter afterwards. Save validates the panel, stores its filter and sets a true dialog result.
 * Cancel and Escape both go through the edit helper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using XPlan.Filters;

namespace XPlan
{
    /// <summary>
    /// FilterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FilterWindow : Window
    {
        /// <summary>
        /// Result of the dialog. It is set by SetFilter(Filter) and by a successful Save, but not
        /// by SetFilter(string) or by edits in the panel.
        /// </summary>
        private Filter filter;
        protected WindowEditHelper editHelper;  // edit window
        protected WindowHelper helper; // Dynamic Resource

        public FilterWindow()
        {
            InitializeComponent();
            // Dynamic Resource
            helper = new WindowHelper(this);
            // edit window
            editHelper = new WindowEditHelper(this);

            // listen events
            filterPanel.Changed += FilterPanel_Changed;

            // hide
            this.All = null;
        }

        /// <summary>
        /// Three-state value that doubles as visibility. Setting null collapses the box, and the
        /// getter reports null whenever the box is not visible, so callers can tell hidden from
        /// unchecked.
        /// </summary>
        public bool? All
        {
            get
            {
                if (allBox.Visibility != Visibility.Visible)
                    return null;
                return allBox.IsChecked;
            }
            set
            {
                allBox.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
                allBox.IsChecked = value;
            }
        }

        /// <summary>
        /// Write-only switch: true labels the save button Apply and false labels it Done, while the
        /// click behaviour stays the same.
        /// </summary>
        public bool IsApply
        {
            set
            {
                if (value)
                    saveButton.Content = "Apply";
                else
                    saveButton.Content = "Done";
            }
        }

        private void FilterPanel_Changed(object sender, EventArgs e)
        {
            try
            {
                RefreshSyntax();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Rebuilds the preview from scratch on each call. The text starts with "all:" only when
        /// All is true, since null and false give no prefix. The panel's current filter text
        /// follows, unless the panel returns null, in which case only the prefix remains. This
        /// local filter is never stored in the field.
        /// </summary>
        private void RefreshSyntax()
        {
            Filter filter = this.filterPanel.GetFilter();
            this.syntaxText.Text = (this.All ?? false) ? "all:" : "";
            if (filter != null)
                this.syntaxText.Text += filter.ToString();
        }

        /// <summary>
        /// Parses the text and loads the result into the panel only. An exception from the parser
        /// propagates to the caller.
        /// </summary>
        public void SetFilter(string filter)
        {
            FilterParser parser = new FilterParser();
            Filter f = parser.Parse(filter);
            this.filterPanel.SetFilter(f);
            this.RefreshSyntax();
        }

        public Filter GetFilter()
        {
            return this.filter;
        }

        public void SetFilter(Filter filter)
        {
            this.filter = filter;
            this.filterPanel.SetFilter(filter);
            this.RefreshSyntax();
        }

        #region Window Operation

        /// <summary>
        /// Escape cancels through the edit helper like the Cancel button, but without that button's
        /// error prompt.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.Escape)
            {
                editHelper.CancelClose();
            }
        }
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validation runs first, so a failure throws before the field or DialogResult
                // change. The error is shown and the window stays open.
                this.filterPanel.Validate();
                this.filter = this.filterPanel.GetFilter();
                this.DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                editHelper.CancelClose();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
        /// <summary>
        /// Checking or unchecking the all box only changes the prefix, so both handlers just
        /// refresh the preview.
        /// </summary>
        private void allBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.RefreshSyntax();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
        private void allBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.RefreshSyntax();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
        #endregion
    }
}
