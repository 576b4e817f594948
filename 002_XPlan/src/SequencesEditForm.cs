/*
 * Lists sequences in a grid ordered by Prefix and lets the user add, edit or remove them through
 * buttons, double-click and keys (F2, Delete, plus). Each entry point wraps its work in a
 * try/catch that reports exceptions through Main.Prompt, so a failure such as the license check
 * becomes an error message and the window stays open. Adding and editing open SequenceEditForm
 * modally on one XSequence. Only a true DialogResult marks the form Changed and refreshes the grid
 * with that sequence selected. Removal is saved straight to the database after a usage check and a
 * confirmation.
 */
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace XPlan
{
    public partial class SequencesEditForm
    {
        /// <summary>
        /// Becomes true after any saved add, edit or removal and is never reset, so it tells
        /// whether anything changed during the window's life.
        /// </summary>
        public bool Changed = false;

        protected WindowHelper helper;

        public SequencesEditForm()
        {
            InitializeComponent();

            helper = new WindowHelper(this);

            // Double-clicking a row takes the same path as the Edit button.
            grid.MouseDoubleClick += new MouseButtonEventHandler(Grid_MouseDoubleClick);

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

        /// <summary>
        /// CheckWrite runs before the limit check and the dialog; an exception from it reaches the
        /// caller's catch, and no dialog opens.
        /// </summary>
        public void NewItem()
        {
            Main.License.CheckWrite();

            var count = Main.Db.Sequences.ToList().Count();
            // The form refuses only when the existing count is greater than
            // XSequence.MaxSequences.
            if (count > XSequence.MaxSequences)
            {
                Main.Prompt.ShowError("Maximum number of sequences reached.");
                return;
            }

            var sequence = new XSequence();
            SequenceEditForm dialog = new SequenceEditForm();
            dialog.Bind(sequence);
            dialog.Owner = this;
            dialog.ShowDialog();

            // A null or false DialogResult, as after cancelling or closing the dialog, leaves the
            // list and Changed untouched.
            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
            {
                this.Changed = true;
                this.Refresh(sequence);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            try
            {
                if (e.Key == Key.F1)
                {
                    Help.ShowHelp(HelpPage.About, this);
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

            var sequence = (XSequence)grid.SelectedItem;
            if (sequence == null)
                return;

            SequenceEditForm dialog = new SequenceEditForm();
            dialog.Owner = this;
            dialog.Bind(sequence);
            dialog.ShowDialog();

            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
            {
                this.Changed = true;
                this.Refresh(sequence);
            }
        }

        /// <summary>
        /// Local holds the entities the context already tracks, so the grid shows in-memory rows,
        /// including one a dialog has just added, without querying again. Passing selected scrolls
        /// to that same object and selects it.
        /// </summary>
        protected void Refresh(XSequence selected = null)
        {
            Main.Db.WorkItemTypes.ToList();

            grid.ItemsSource = Main.Db.Sequences.Local.OrderBy(i => i.Prefix);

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

            Main.License.CheckWrite();

            var sequence = (XSequence)grid.SelectedItem;
            if (sequence == null)
                return;

            // A sequence referenced by any work item or any work item type is kept, and the user
            // gets a warning instead of the confirmation.
            if (XWorkItem.IsSequenceUsed(sequence.Id) || XWorkItemType.IsSequenceUsed(sequence.Id))
            {
                Main.Prompt.ShowWarning("The sequence '" + sequence.Prefix + "' is in use and cannot be removed.");
                return;
            }

            if (Main.Prompt.AskConfirmation("Do you want to remove the '" + sequence.Prefix + "' sequence?"))
            {
                // SaveChanges writes the removal at once, before the grid is rebuilt from the
                // remaining tracked sequences.
                Main.Db.Sequences.Remove(sequence);
                Main.Db.SaveChanges();
                this.Changed = true;
                this.Refresh();
            }
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Help.ShowHelp(HelpPage.About, this);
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
                    Help.ShowHelp(HelpPage.About, this);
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
