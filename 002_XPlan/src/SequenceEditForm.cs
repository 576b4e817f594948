/*
 * Edits an XSequence's prefix and digit count in a dialog. Bind copies the item into the two text
 * boxes and must run before any save, since Validate and WriteDb read _item. A save, from the
 * button or the Return key, runs a write check on Main.License, then Validate, then WriteDb, and
 * only after that sets DialogResult true and closes. Any exception on that path is caught in the
 * click handler and shown with Main.Prompt.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for SequenceEditWindow.xaml
    /// </summary>
    public partial class SequenceEditForm : Window
    {
        protected WindowHelper helper;
        protected WindowEditHelper editHelper;

        /// <summary>
        /// Item being edited. An Id of zero or less marks an item not yet in Main.Db.Sequences,
        /// which WriteDb adds.
        /// </summary>
        XSequence _item;

        public SequenceEditForm()
        {
            InitializeComponent();

            helper = new WindowHelper(this);
            editHelper = new WindowEditHelper(this);
        }

        public void Bind(XSequence item)
        {
            _item = item;
            prefixBox.Text = item.Prefix;
            digitsBox.Text = item.Digits.ToString();

            prefixBox.Focus();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            if (e.Key == Key.Escape)
            {
                editHelper.CancelClose();
            }
            else if (e.Key == Key.Return)
            {
                // Return reuses the save click handler so that key saves get the same exception
                // reporting; KeyEventArgs derives from RoutedEventArgs, so it can be passed as the
                // argument.
                saveButton_Click(this, e);
            }
        }

        bool Validate()
        {
            if (String.IsNullOrWhiteSpace(prefixBox.Text))
            {
                editHelper.OnValidationFailed(prefixBox, "Prefix required.");
                return false;
            }
            // Only the first item with this prefix is compared. An existing item passes when that
            // first match is itself, while a new item fails on any match.
            var items_first = XSequence.ItemsByPrefix(prefixBox.Text);
            if (_item.Id > 0)
            {
                if (items_first != null && items_first.Count() > 0 && items_first.First().Id != _item.Id)
                {
                    editHelper.OnValidationFailed(prefixBox, "Duplicated prefix.");
                    return false;
                }
            }
            else
            {
                if (items_first != null && items_first.Count() > 0)
                {
                    editHelper.OnValidationFailed(prefixBox, "Duplicated prefix.");
                    return false;
                }
            }

            if (String.IsNullOrWhiteSpace(digitsBox.Text))
            {
                editHelper.OnValidationFailed(digitsBox, "Missing digits.");
                return false;
            }
            byte digits_value;
            // byte.TryParse rejects any text outside 0-255, and the XSequence bounds then narrow
            // the range; "300" or "abc" fails the parse before the bounds are checked.
            if (!byte.TryParse(digitsBox.Text, out digits_value) || digits_value < XSequence.MinDigitsCount || digits_value > XSequence.MaxDigitsCount)
            {
                editHelper.OnValidationFailed(digitsBox, "Digits value must be a " + XSequence.MinDigitsCount + "-" + XSequence.MaxDigitsCount + " integer number.");
                return false;
            }

            return true;
        }
        void WriteDb()
        {
            _item.Prefix = prefixBox.Text;
            // Parse cannot fail here because Validate has already parsed the same text.
            _item.Digits = byte.Parse(digitsBox.Text);

            if (_item.Id <= 0)
            {
                _item.SetNewId();
                Main.Db.Sequences.Add(_item);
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
        void SaveAndClose()
        {
            Main.License.CheckWrite();

            if (!Validate())
            {
                return;
            }
            WriteDb();

            this.DialogResult = true;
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
        private void hierarchyHelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Help.ShowHelp(HelpPage.Hierarchy, this);
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
    }
}
