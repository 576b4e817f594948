/*
 * Edits an XWorkItemType's name, level, border thickness, sequence and RGB color in a dialog. The
 * constructor wires the palette to the three RGB text boxes, so picking a palette color fills the
 * boxes, and any edit to a box redraws colorSample. Bind fills the controls from the item and
 * fills the sequence combo from Main.Db.Sequences. It must run before saving, since Validate and
 * WriteDb read _item. Saving runs a license write check, then Validate, then WriteDb, and sets
 * DialogResult true only after the write; exceptions on that path are shown through Main.Prompt.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for TypeEditWindow.xaml
    /// </summary>
    public partial class TypeEditForm : Window
    {
        protected WindowHelper helper;
        protected WindowEditHelper editHelper;

        XWorkItemType _item;

        public TypeEditForm()
        {
            InitializeComponent();

            helper = new WindowHelper(this);
            editHelper = new WindowEditHelper(this);

            palette.Changed += Palette_Changed;
            customColorButton.Click += CustomColorButton_Click;

            r.TextChanged += Color_TextChanged;
            g.TextChanged += Color_TextChanged;
            b.TextChanged += Color_TextChanged;

            var colors = new byte[] { 207, 223, 239, 255 };
            palette.Compile(colors);

            sequencePanel.Visibility = Main.IsSequenceConfigAvailable ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CustomColorButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the palette value selects custom entry. Palette_Changed handles a null
            // value by enabling the RGB boxes without changing their text.
            palette.Value = null;
        }

        private void Palette_Changed(object sender, EventArgs e)
        {
            if (!palette.Value.HasValue)
            {
                r.IsEnabled = true;
                g.IsEnabled = true;
                b.IsEnabled = true;
                return;
            }
            // The boxes stay editable only when the value is not one of the palette's own colors,
            // so a loaded color that lies outside the palette can still be adjusted.
            r.IsEnabled = !palette.IsValueIncluded();
            g.IsEnabled = !palette.IsValueIncluded();
            b.IsEnabled = !palette.IsValueIncluded();
            // Each assignment raises Color_TextChanged, so the sample is redrawn three times and
            // shows the final color once the B box is set.
            r.Text = palette.Value.Value.R.ToString();
            g.Text = palette.Value.Value.G.ToString();
            b.Text = palette.Value.Value.B.ToString();
        }

        private void Color_TextChanged(object sender, TextChangedEventArgs e)
        {
            byte r_value, g_value, b_value;
            // All three boxes must parse as bytes. A blank box or a value such as "256" paints the
            // sample white instead of throwing.
            if (byte.TryParse(r.Text, out r_value)
                && byte.TryParse(g.Text, out g_value)
                && byte.TryParse(b.Text, out b_value))
            {
                colorSample.Background = new SolidColorBrush(Color.FromRgb(r_value, g_value, b_value));
            }
            else
            {
                colorSample.Background = new SolidColorBrush(Colors.White);
            }
        }

        public void Bind(XWorkItemType item)
        {
            _item = item;

            nameBox.Text = item.Name;

            // Only an existing item loads its level, with its thickness rounded to one decimal
            // place. For a new item levelBox is left unfilled and the thickness defaults to 1.
            if (item.Id > 0)
            {
                borderThicknessBox.Text = Math.Round((double)item.BorderThickness, 1).ToString();
                levelBox.Text = item.Level.ToString();
            }
            else
            {
                borderThicknessBox.Text = "1";
            }

            palette.Value = item.RgbColor;

            // The placeholder carries a null value, which GetSequenceId turns into 0 and Validate
            // rejects, so a real sequence must be chosen before saving.
            sequenceBox.Items.Add(new ListItem(default(int?), "- select sequence -"));
            sequenceBox.SelectedIndex = 0;
            foreach (var c in Main.Db.Sequences.OrderBy(o => o.Prefix))
            {
                sequenceBox.Items.Add(new ListItem(c.Id, c.Prefix));
                // The item's own sequence is selected, or for a new item (Id 0) the default
                // sequence. If neither is in the list, the placeholder at index 0 stays selected.
                if (c.Id == item.SequenceId || (item.Id == 0 && c.Id == XSequence.DefaultSequenceId))
                {
                    sequenceBox.SelectedIndex = sequenceBox.Items.Count - 1;
                }
            }

            nameBox.Focus();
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
                saveButton_Click(this, e);
            }
        }

        bool Validate()
        {
            if (String.IsNullOrWhiteSpace(nameBox.Text))
            {
                editHelper.OnValidationFailed(nameBox, "Name required.");
                return false;
            }
            var items_first = XWorkItemType.ItemsByName(nameBox.Text);
            if (_item.Id > 0)
            {
                // Only the first item returned for this name is compared. An existing item passes
                // when that first match is itself, while a new item fails on any match.
                if (items_first != null && items_first.Count() > 0 && items_first.First().Id != _item.Id)
                {
                    editHelper.OnValidationFailed(nameBox, "Duplicated name.");
                    return false;
                }
            }
            else
            {
                if (items_first != null && items_first.Count() > 0)
                {
                    editHelper.OnValidationFailed(nameBox, "Duplicated name.");
                    return false;
                }
            }

            if (String.IsNullOrWhiteSpace(levelBox.Text))
            {
                editHelper.OnValidationFailed(levelBox, "Missing level.");
                return false;
            }
            byte level_value;
            // Levels run from 1 to 255: byte.TryParse rejects values above 255, and this check
            // rejects 0.
            if (!byte.TryParse(levelBox.Text, out level_value) || level_value < 1)
            {
                editHelper.OnValidationFailed(levelBox, "Level value must be a 1-255 integer number.");
                return false;
            }
            // CanChangeLevel is consulted only for a saved item whose level actually changes, so a
            // new item or an unchanged level skips it.
            if (_item.Id > 0 && level_value != _item.Level && !_item.CanChangeLevel(level_value))
            {
                editHelper.OnValidationFailed(levelBox, "The level change is incompatible with the current data.");
                return false;
            }

            if (GetSequenceId() == 0)
            {
                Main.Prompt.ShowError("Select sequence.");
                sequenceBox.Focus();
                return false;
            }

            if (String.IsNullOrWhiteSpace(borderThicknessBox.Text))
            {
                editHelper.OnValidationFailed(borderThicknessBox, "Missing border thickness.");
                return false;
            }
            byte border_thickness_value;
            // The text must be a whole number within Card's border bounds; "2.5" fails
            // byte.TryParse before the bounds are checked.
            if (!byte.TryParse(borderThicknessBox.Text, out border_thickness_value)
                || border_thickness_value < Card.MinBorderThickness
                || border_thickness_value > Card.MaxBorderThickness)
            {
                editHelper.OnValidationFailed(borderThicknessBox, "Border thickness value must be a " + Card.MinBorderThickness + "-" + Card.MaxBorderThickness + " integer number.");
                return false;
            }

            if (String.IsNullOrWhiteSpace(r.Text)
                || String.IsNullOrWhiteSpace(g.Text)
                || String.IsNullOrWhiteSpace(b.Text))
            {
                editHelper.OnValidationFailed(nameBox, "Missing color.");
                return false;
            }
            byte r_value, g_value, b_value;
            if (!byte.TryParse(r.Text, out r_value)
                || !byte.TryParse(g.Text, out g_value)
                || !byte.TryParse(b.Text, out b_value))
            {
                editHelper.OnValidationFailed(nameBox, "RGB values must be 0-255 integer numbers.");
                return false;
            }

            return true;
        }
        int GetSequenceId()
        {
            // SelectedValue is cast to ListItem, so the combo must hold ListItem entries with an
            // int? value, as Bind adds them; a null value maps to 0.
            var sequence_id = (int?)((ListItem)sequenceBox.SelectedValue).Value;
            return sequence_id == null ? 0 : sequence_id.Value;
        }
        void WriteDb()
        {
            _item.Name = nameBox.Text;
            // Each Parse repeats a conversion that Validate has already checked, so none of them
            // fails after Validate passes.
            _item.ColorR = byte.Parse(r.Text);
            _item.ColorG = byte.Parse(g.Text);
            _item.ColorB = byte.Parse(b.Text);
            _item.Level = byte.Parse(levelBox.Text);
            _item.SequenceId = GetSequenceId();
            _item.BorderThickness = byte.Parse(borderThicknessBox.Text);

            // A zero or negative Id marks a new item, which gets an Id from SetNewId before it is
            // added to Main.Db.WorkItemTypes. An existing item only goes through SaveChanges.
            if (_item.Id <= 0)
            {
                _item.SetNewId();

                Main.Db.WorkItemTypes.Add(_item);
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

            // The caller sees DialogResult true only after SaveChanges returns. A failed
            // validation returns above and leaves the window open for correction.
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
        private void levelBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // F1 in the level box opens the same hierarchy help page as hierarchyHelpButton.
                if (e.Key == Key.F1)
                {
                    Help.ShowHelp(HelpPage.Hierarchy, this);
                }
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
    }
}
