/*
 * Edits one saved view: its name, its free-text filter, its row grouping and a quick filter built
 * from check boxes. Bind must run before the window is shown. It keeps the item, fills the
 * grouping list, and adds one check box per work item state and type from Main.Db. It then ticks
 * every box from the item's stored quick filter. Each tick change rebuilds the quick filter text
 * shown in quickFilterQueryBox. Saving, from the button or the Return key, checks the licence,
 * validates the name and the filter syntax, copies the fields into the item, adds a new item to
 * Main.Db.Views, saves, and closes with DialogResult true. The filter can also be edited visually
 * in FilterWindow through the edit button, a double click or F2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using XPlan.Filters;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for ViewEditForm.xaml
    /// </summary>
    public partial class ViewEditForm : Window
    {
        /// <summary>
        /// The view being edited. It is set by Bind and read by every refresh, validation and save
        /// step, so Bind has to come first.
        /// </summary>
        private XView item;
        protected WindowEditHelper editHelper;
        protected WindowHelper helper;

        public ViewEditForm()
        {
            this.InitializeComponent();
            helper = new WindowHelper(this);
            editHelper = new WindowEditHelper(this);
        }

        /// <summary>
        /// Write-only. It changes only the save button caption, not what saving does.
        /// </summary>
        public bool AlsoApply
        {
            set
            {
                if (value)
                    saveButton.Content = "Save and Apply";
                else
                    saveButton.Content = "Save";
            }
        }

        public void Bind(XView item)
        {
            this.item = item;
            Filter xFilter = item.GetQuickFilter();

            nameBox.Text = item.Name;
            filterBox.Text = item.Filter;

            rowGroupingBox.Items.Add(new ListItem(ViewGrouping.None, "- none -"));
            rowGroupingBox.Items.Add(new ListItem(ViewGrouping.Type, "Work item types"));
            rowGroupingBox.Items.Add(new ListItem(ViewGrouping.Tag, "Tags"));
            rowGroupingBox.Items.Add(new ListItem(ViewGrouping.Priority, "Priority"));
            rowGroupingBox.Items.Add(new ListItem(ViewGrouping.Urgency, "Urgency"));
            rowGroupingBox.Items.Add(new ListItem(ViewGrouping.Importance, "Importance"));
            // Need is offered when the Need field setting is on. It is also offered when an
            // existing view already groups by Need, so that grouping can still be selected after
            // the setting is turned off.
            if (StoreSettings.NeedField != PriorityFieldMode.None ||
                (item.Id > 0 && item.RowGrouping == ViewGrouping.Need))
            {
                rowGroupingBox.Items.Add(new ListItem(ViewGrouping.Need, "Need"));
            }

            // Id > 0 marks a view already in the database. New views start on the first entry, "-
            // none -".
            if (item.Id > 0)
                SelectGrouping(item.RowGrouping);
            else
                rowGroupingBox.SelectedIndex = 0;

            // Load State checkboxes
            foreach (XWorkItemState state in Main.Db.WorkItemStates)
            {
                CheckBox box = new CheckBox();
                TextBlock text = new TextBlock();
                text.Text = state.Name;
                text.TextWrapping = TextWrapping.Wrap;
                box.Content = text;
                box.Tag = state.Name;
                // A box starts ticked unless the quick filter holds a state<>name clause for it.
                // With no quick filter every box is ticked.
                box.IsChecked = xFilter == null || !xFilter.Contains(FilterField.State, FilterOperator.Different, state.Name); ;

                // Handlers are attached after the initial IsChecked, so that first assignment does
                // not trigger a refresh.
                box.Checked += Box_Checked;
                box.Unchecked += Box_Unchecked;

                statePanel.Children.Add(box);
            }

            // Load Type checkboxes
            foreach (XWorkItemType type in Main.Db.WorkItemTypes)
            {
                CheckBox box = new CheckBox();
                TextBlock text = new TextBlock();
                text.Text = type.Name;
                text.TextWrapping = TextWrapping.Wrap;
                box.Content = text;
                box.Tag = type.Name;
                box.IsChecked = xFilter == null || !xFilter.Contains(FilterField.StateType, FilterOperator.Different, type.Name);

                box.Checked += Box_Checked;
                box.Unchecked += Box_Unchecked;

                typePanel.Children.Add(box);
            }

            // Re-reads item.QuickFilter and re-ticks all boxes, overriding the ticks set above.
            // Ticks that change here raise Checked or Unchecked, and the handlers that are wired
            // then refresh the query text.
            RefreshQuickFilters();

            nameBox.Focus();
        }

        /// <summary>
        /// Shared by every state and type check box created in Bind. Any tick change rebuilds the
        /// displayed quick filter.
        /// </summary>
        void Box_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshQuickFilterQuery();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        void Box_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshQuickFilterQuery();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Finds the list entry whose ListItem value equals the grouping. If none matches, it falls
        /// back to index 0, the "- none -" entry.
        /// </summary>
        protected void SelectGrouping(ViewGrouping grouping)
        {
            for (int i = 0; i < rowGroupingBox.Items.Count; i++)
            {
                if ((ViewGrouping)((ListItem)rowGroupingBox.Items[i]).Value == grouping)
                {
                    rowGroupingBox.SelectedIndex = i;
                    return;
                }
            }

            // assume None as default
            rowGroupingBox.SelectedIndex = 0;
        }

        private void filterHelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Help.ShowHelp(HelpPage.SearchSyntax, this);
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// F1 opens the search syntax help and F2 opens the visual filter editor. Both are handled
        /// only while the filter box has focus.
        /// </summary>
        private void filterBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1) // Help
                {
                    Help.ShowHelp(HelpPage.SearchSyntax, this);
                }
                if (e.Key == Key.F2)
                    ShowVisualEdit();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Escape cancels through the edit helper. Return saves from anywhere in the window,
        /// including while typing in the filter box. Errors are shown and the window stays open.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);

                if (e.Key == Key.Escape)
                {
                    editHelper.CancelClose();
                }
                else if (e.Key == Key.Return)
                {
                    SaveAndClose();
                }
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Assumes an entry is selected, which Bind always arranges. A null value in the selected
        /// ListItem is read as None.
        /// </summary>
        private ViewGrouping GetRowGrouping()
        {
            object g = ((ListItem)rowGroupingBox.SelectedValue).Value;
            if (g == null)
                return ViewGrouping.None;
            else return (ViewGrouping)g;
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure. It reports that failure on the
        /// offending control through editHelper and returns false.
        /// </summary>
        private bool Validate()
        {
            if (String.IsNullOrWhiteSpace(nameBox.Text))
            {
                editHelper.OnValidationFailed(nameBox, "Name required");
                return false;
            }

            IEnumerable<XView> viewDups = XView.ItemsByName(nameBox.Text);
            // For an existing view only the first match is compared. Editing view 7 passes if the
            // first match has Id 7 and fails if it has Id 3. A new view fails on any match.
            if (item.Id > 0)
            {
                if (viewDups != null && viewDups.Count() > 0 && viewDups.First().Id != item.Id)
                {
                    editHelper.OnValidationFailed(nameBox, "Duplicated name.");
                    return false;
                }
            }
            else if (viewDups != null && viewDups.Count() > 0)
            {
                editHelper.OnValidationFailed(nameBox, "Duplicated name.");
                return false;
            }

            // parse visual filter
            try
            {
                // The text is parsed only to check its syntax, and the result is discarded. The
                // quick filter built from the boxes is not checked here.
                FilterParser parser = new FilterParser();
                parser.Parse(filterBox.Text);
            }
            catch (Exception e)
            {
                editHelper.OnValidationFailed(filterBox, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the quick filter from the unticked boxes only, one "&lt;&gt;" clause each, joined
        /// with AND; state and type names are quoted. Example: Closed and the state "In progress"
        /// unticked gives statetype&lt;&gt;Closed AND state&lt;&gt;"In progress". With everything
        /// ticked the result is an empty string.
        /// </summary>
        private string GetQuickFilterQuery()
        {
            string qFilter = "";
            // Every child of the three panels is cast to CheckBox, so any other element in them
            // makes the loop throw.
            foreach (CheckBox stBox in stateTypePanel.Children)
            {
                if (!stBox.IsChecked.GetValueOrDefault())
                    qFilter += " AND statetype<>" + ((string)stBox.Tag);
            }
            foreach (CheckBox sBox in statePanel.Children)
            {
                if (!sBox.IsChecked.GetValueOrDefault())
                    qFilter += " AND state<>\"" + ((string)sBox.Tag) + "\"";
            }
            foreach (CheckBox tBox in typePanel.Children)
            {
                if (!tBox.IsChecked.GetValueOrDefault())
                    qFilter += " AND type<>\"" + ((string)tBox.Tag) + "\"";
            }
            if (!startDateInFutureBox.IsChecked.GetValueOrDefault())
                qFilter += " AND startdate<>future";

            // Each clause is appended with a leading " AND ", so the first one (5 characters) is
            // stripped. For example, " AND type<>\"Bug\"" becomes type<>"Bug".
            if (qFilter.StartsWith(" AND "))
                qFilter = qFilter.Substring(5);
            return qFilter.Trim();
        }

        /// <summary>
        /// Derives ticks from the item's stored quick filter, not from the current boxes. A box is
        /// ticked unless a matching "&lt;&gt;" clause exists. If parsing fails, the error is shown
        /// and the remaining boxes keep their current ticks.
        /// </summary>
        private void RefreshQuickFilters()
        {
            try
            {
                // refresh checkboxes
                FilterParser fp = new FilterParser();
                Filter xFilter = fp.Parse(item.QuickFilter);
                openStateTypeBox.IsChecked = xFilter == null || !xFilter.Contains(FilterField.StateType, FilterOperator.Different, WorkItemStateType.Open.ToString());
                progressStateTypeBox.IsChecked = xFilter == null || !xFilter.Contains(FilterField.StateType, FilterOperator.Different, WorkItemStateType.Progress.ToString());
                closedStateTypeBox.IsChecked = xFilter == null || !xFilter.Contains(FilterField.StateType, FilterOperator.Different, WorkItemStateType.Closed.ToString());
                foreach (CheckBox stBox in statePanel.Children)
                {
                    stBox.IsChecked = xFilter == null || !xFilter.Contains(FilterField.State, FilterOperator.Different, (string)stBox.Tag);
                }
                foreach (CheckBox tBox in typePanel.Children)
                {
                    tBox.IsChecked = xFilter == null || !xFilter.Contains(FilterField.Type, FilterOperator.Different, (string)tBox.Tag);
                }
                startDateInFutureBox.IsChecked = xFilter == null || !xFilter.Contains(FilterField.StartDate, FilterOperator.Different, FilterConstValue.Future);
            }
            catch (Exception e)
            {
                Main.Prompt.ShowError(e);
            }
        }

        /// <summary>
        /// Only the displayed text gets an "AND " prefix, for example "AND
        /// startdate&lt;&gt;future". An empty query stays empty. The value saved in WriteDb has no
        /// prefix.
        /// </summary>
        private void RefreshQuickFilterQuery()
        {
            string query = GetQuickFilterQuery();
            if (!String.IsNullOrEmpty(query))
                query = "AND " + query;
            quickFilterQueryBox.Text = query;
        }

        /// <summary>
        /// Copies every field from the controls into the item, always resetting ColumnGrouping to
        /// None. A new item (Id &lt;= 0) gets an id and is added to Views before SaveChanges. An
        /// existing item is not added again.
        /// </summary>
        private void WriteDb()
        {
            item.Name = nameBox.Text;
            item.Filter = filterBox.Text;
            item.QuickFilter = GetQuickFilterQuery();
            item.RowGrouping = GetRowGrouping();
            item.ColumnGrouping = ViewGrouping.None;
            if (item.Id <= 0)
            {
                item.SetNewId();
                Main.Db.Views.Add(item);
            }
            Main.Db.SaveChanges();
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveAndClose();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// The licence check runs before validation and writing. If it or WriteDb throws, the
        /// callers show the error and the window stays open. A failed validation returns without
        /// closing.
        /// </summary>
        private void SaveAndClose()
        {
            Main.License.CheckWrite();

            if (!Validate())
                return;

            WriteDb();
            DialogResult = true;
            Close();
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

        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowVisualEdit();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// A parse error propagates to the caller's handler, so the editor does not open. A null
        /// parse result seeds the editor with a Find filter holding a null value. The filter box
        /// changes only when the editor returns true, and an empty result from the editor clears
        /// the box.
        /// </summary>
        private void ShowVisualEdit()
        {
            FilterWindow form = new FilterWindow();
            FilterParser fp = new FilterParser();
            Filter xFilter = fp.Parse(this.filterBox.Text);
            if (xFilter == null)
                xFilter = new EqualFilter(FilterField.Find, null);

            form.SetFilter(xFilter);
            bool? res = form.ShowDialog();
            if (res.HasValue && res.Value)
            {
                Filter newFilter = form.GetFilter();
                if (newFilter != null)
                    this.filterBox.Text = newFilter.ToString();
                else
                    this.filterBox.Text = "";
            }
        }

        private void filterBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ShowVisualEdit();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// These six state-type and future-start handlers only rebuild the displayed query text.
        /// Nothing is saved until SaveAndClose.
        /// </summary>
        private void openStateTypeBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshQuickFilterQuery();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void openStateTypeBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshQuickFilterQuery();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void progressStateTypeBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshQuickFilterQuery();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void progressStateTypeBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshQuickFilterQuery();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void closedStateTypeBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshQuickFilterQuery();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void closedStateTypeBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshQuickFilterQuery();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void startDateInFutureBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshQuickFilterQuery();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void startDateInFutureBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshQuickFilterQuery();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
    }
}
