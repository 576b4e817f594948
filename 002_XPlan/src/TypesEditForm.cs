/*
 * Lists work item types in a grid and lets the user add, edit or remove them, with each entry
 * point reporting exceptions through Main.Prompt. Adding and editing open TypeEditForm modally on
 * one XWorkItemType; a true DialogResult sets Changed and refreshes the grid with that type
 * selected. Refresh also hands the sequences, ordered by Prefix, to the grid's subSequences
 * resource. The sequence column shows only when Main.IsSequenceConfigAvailable is true. Removal
 * keeps at least one type and refuses types still used by work items.
 */
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace XPlan
{
    public partial class TypesEditForm
    {
        /// <summary>
        /// Becomes true after any saved add, edit or removal; nothing resets it.
        /// </summary>
        public bool Changed = false;

        protected WindowHelper helper;

        public TypesEditForm()
        {
            InitializeComponent();

            helper = new WindowHelper(this);

            grid.MouseDoubleClick += new MouseButtonEventHandler(Grid_MouseDoubleClick);

            // Collapsed hides the column without reserving space for it.
            this.sequenceColumn.Visibility = Main.IsSequenceConfigAvailable ? Visibility.Visible : Visibility.Collapsed;

            this.Refresh();
        }

        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.EditItem();
            }
            catch (System.Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        public void AddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.NewItem();
            }
            catch (System.Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        public void Edit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.EditItem();
            }
            catch (System.Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        public void Remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.RemoveItem();
            }
            catch (System.Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        public void NewItem()
        {
            Main.License.CheckWrite();

            var count = Main.Db.WorkItemTypes.ToList().Count();
            // The form refuses only when the existing count is greater than
            // XWorkItemType.MaxWorkItemTypes; CheckWrite above runs first.
            if (count > XWorkItemType.MaxWorkItemTypes)
            {
                Main.Prompt.ShowError("Maximum number of types reached.");
                return;
            }

            var item = new XWorkItemType();
            TypeEditForm dialog = new TypeEditForm();
            // A new type starts with White as its colour before Bind hands it to the dialog.
            item.RgbColor = System.Windows.Media.Colors.White;
            dialog.Bind(item);
            dialog.Owner = this;
            dialog.ShowDialog();

            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
            {
                this.Changed = true;
                this.Refresh(item);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            try
            {
                if (e.Key == Key.F1)
                {
                    Help.ShowHelp(HelpPage.Types, this);
                }
            }
            catch (System.Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        protected void EditItem()
        {
            // An empty grid returns before the license check; a missing selection returns only
            // after it.
            if (grid.Items.Count <= 0)
                return;

            Main.License.CheckWrite();

            var item = (XWorkItemType)grid.SelectedItem;
            if (item == null)
                return;

            TypeEditForm dialog = new TypeEditForm();
            dialog.Owner = this;
            dialog.Bind(item);
            dialog.ShowDialog();

            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
            {
                this.Changed = true;
                this.Refresh(item);
            }
        }

        protected void Refresh(XWorkItemType selected = null)
        {
            // Enumerating the set makes the context track every type, so Local below holds the
            // full list and not just rows touched earlier.
            Main.Db.WorkItemTypes.ToList();

            // The second OrderBy re-sorts by Level. Because LINQ ordering is stable, types with
            // equal Level stay in Name order: Task (1), Bug (0), Epic (1) becomes Bug, Epic, Task.
            grid.ItemsSource = Main.Db.WorkItemTypes.Local.OrderBy(i => i.Name).OrderBy(i => i.Level);

            var resource = grid.Resources["subSequences"] as CollectionViewSource; 
            // Sequences come from Local, so only sequences the context already tracks are listed.
            resource.Source = Main.Db.Sequences.Local.OrderBy(i => i.Prefix);

            if (selected != null)
            {
                grid.ScrollIntoView(selected);
                grid.SelectedItem = selected;
            }
        }

        protected void RemoveItem()
        {
            if (grid.Items.Count <= 0)
                return;

            // With a single row left, removal is refused before the license check or selection,
            // which keeps at least one type.
            if (grid.Items.Count == 1)
            {
                Main.Prompt.ShowWarning("At least one work item type must be there.");
                return;
            }

            Main.License.CheckWrite();

            var item = (XWorkItemType)grid.SelectedItem;
            if (item == null)
                return;

            // A type that any work item uses is kept, and the user is warned instead of asked to
            // confirm.
            if (XWorkItem.IsTypeUsed(item.Id))
            {
                Main.Prompt.ShowWarning("The type '" + item.Name + "' contains work items and cannot be removed.");
                return;
            }

            if (Main.Prompt.AskConfirmation("Do you want to remove the '" + item.Name + "' type?"))
            {
                // SaveChanges writes the removal before the grid is rebuilt.
                Main.Db.WorkItemTypes.Remove(item);
                Main.Db.SaveChanges();
                this.Changed = true;
                this.Refresh();
            }
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Help.ShowHelp(HelpPage.Types, this);
            }
            catch (System.Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)
                {
                    Help.ShowHelp(HelpPage.Types, this);
                }
                else if (e.Key == Key.F2)
                {
                    this.EditItem();
                }
                else if (e.Key == Key.Delete)
                {
                    this.RemoveItem();
                }
                else if (e.Key == Key.Add || e.Key == Key.OemPlus)
                {
                    this.NewItem();
                }
            }
            catch (System.Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
    }
} // namespace XPlan
