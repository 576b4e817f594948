/*
 * Modal dialog that edits one XWorkItemState. Bind fills the name box, a fixed type list and the
 * colour palette from the item. Palette changes copy the colour into the R, G and B boxes, and
 * every text change redraws the colour sample. Save or Return checks the write license, validates,
 * writes the item and closes with DialogResult true; Escape or Cancel closes with false. Bind must
 * run before the dialog is shown, because Validate and WriteDb use the bound item.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;

namespace XPlan
{
    public partial class StateEditForm
    {
        /// <summary>
        /// The state being edited; Bind sets it, and WriteDb writes into this same object.
        /// </summary>
        private XWorkItemState item;

        protected WindowHelper helper;

        protected WindowEditHelper editHelper;

        public StateEditForm()
        {
            InitializeComponent();

            this.helper = new WindowHelper(this);
            this.editHelper = new WindowEditHelper(this);

            this.palette.Changed += new System.EventHandler(this.Palette_Changed);
            this.customColorButton.Click += new RoutedEventHandler(this.CustomColorButton_Click);

            this.r.TextChanged += new TextChangedEventHandler(this.Color_TextChanged);
            this.g.TextChanged += new TextChangedEventHandler(this.Color_TextChanged);
            this.b.TextChanged += new TextChangedEventHandler(this.Color_TextChanged);

            byte[] list = new byte[4] { 0xcf, 0xdf, 0xef, 0xff };
            // The palette is compiled from this four-value list in the constructor, before Bind
            // sets its Value.
            this.palette.Compile(list);
        }

        private void CustomColorButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the palette value lets Palette_Changed unlock the R, G and B boxes for
            // manual entry.
            this.palette.Value = null;
        }

        private void Palette_Changed(object sender, System.EventArgs e)
        {
            if (this.palette.Value == null)
            {
                this.r.IsEnabled = true;
                this.g.IsEnabled = true;
                this.b.IsEnabled = true;
            }
            else
            {
                // With a palette value, the boxes stay editable only when IsValueIncluded returns
                // false. Writing their text below fires Color_TextChanged, which repaints the
                // sample.
                this.r.IsEnabled = !this.palette.IsValueIncluded();
                this.g.IsEnabled = !this.palette.IsValueIncluded();
                this.b.IsEnabled = !this.palette.IsValueIncluded();
                this.r.Text = this.palette.Value.Value.R.ToString();
                this.g.Text = this.palette.Value.Value.G.ToString();
                this.b.Text = this.palette.Value.Value.B.ToString();
            }
        }

        private void Color_TextChanged(object sender, TextChangedEventArgs e)
        {
            byte rr, gg, bb;
            // All three boxes must hold whole numbers from 0 to 255. For example, "300" or an
            // empty box fails byte.TryParse, and the sample falls back to white.
            if (byte.TryParse(this.r.Text, out rr) && byte.TryParse(this.g.Text, out gg) && byte.TryParse(this.b.Text, out bb))
            {
                this.colorSample.Background = new SolidColorBrush(Color.FromRgb(rr, gg, bb));
            }
            else
            {
                this.colorSample.Background = new SolidColorBrush(Colors.White);
            }
        }


        public void Bind(XWorkItemState item)
        {
            this.item = item;

            this.nameBox.Text = item.Name;

            // Each list position equals its type value: index 0 is the placeholder, and indexes 1
            // to 3 carry the bytes 1 to 3.
            this.typeBox.Items.Add(new ListItem(null, "- select type -"));
            this.typeBox.Items.Add(new ListItem((byte)1, "Open"));
            this.typeBox.Items.Add(new ListItem((byte)2, "Progress"));
            this.typeBox.Items.Add(new ListItem((byte)3, "Closed"));

            if (item.Id > 0)
            {
                // Because positions match values, an existing state with TypeId 2 selects index 2,
                // Progress. A new state (Id 0 or less) starts on the placeholder.
                this.typeBox.SelectedIndex = item.TypeId;
            }
            else
            {
                this.typeBox.SelectedIndex = 0;
            }

            this.palette.Value = new Color?(item.RgbColor);

            this.nameBox.Focus();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            if (e.Key == Key.Escape)
            {
                this.editHelper.CancelClose();
            }
            else if (e.Key == Key.Return)
            {
                // Return goes through the Save handler, so its exceptions are shown to the user
                // and do not escape the key event.
                this.saveButton_Click(this, e);
            }
        }

        private bool Validate()
        {
            if (string.IsNullOrWhiteSpace(this.nameBox.Text))
            {
                this.editHelper.OnValidationFailed(this.nameBox, "Name required.");
                return false;
            }

            // The name must be unique among states, but an existing state may keep its own name.
            // If the state with Id 5 is saved under its own name, the first match has Id 5 and
            // passes; any match for a new state fails.
            var items = XWorkItemState.ItemsByName(this.nameBox.Text);
            if (this.item.Id > 0)
            {
                if (items != null && items.Count() > 0 && items.First().Id != this.item.Id)
                {
                    this.editHelper.OnValidationFailed(this.nameBox, "Duplicated name.");
                    return false;
                }
            }
            else
            {
                if (items != null && items.Count() > 0)
                {
                    this.editHelper.OnValidationFailed(this.nameBox, "Duplicated name.");
                    return false;
                }
            }

            // GetTypeId returns 0 only for the placeholder, so this catches a type that was not
            // chosen.
            if (this.GetTypeId() == 0)
            {
                Main.Prompt.ShowError("Select type.");
                this.typeBox.Focus();
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.r.Text) || string.IsNullOrWhiteSpace(this.g.Text) || string.IsNullOrWhiteSpace(this.b.Text))
            {
                this.editHelper.OnValidationFailed(this.nameBox, "Missing color.");
                return false;
            }

            // Reached only when all three boxes have text. It rejects non-numbers and values
            // outside 0-255, which also ensures that the byte.Parse calls in WriteDb succeed.
            byte rr, gg, bb;
            if (byte.TryParse(this.r.Text, out rr) == false || byte.TryParse(this.g.Text, out gg) == false || byte.TryParse(this.b.Text, out bb) == false)
            {
                this.editHelper.OnValidationFailed(this.nameBox, "RGB values must be 0-255 integer numbers.");
                return false;
            }

            return true;
        }

        private byte GetTypeId()
        {
            var li = this.typeBox.SelectedValue as ListItem;
            if (li.Value == null)
            {
                return 0;
            }
            return (byte)li.Value;
        }

        private void WriteDb()
        {
            this.item.Name = this.nameBox.Text;
            this.item.TypeId = this.GetTypeId();
            this.item.ColorR = byte.Parse(this.r.Text);
            this.item.ColorG = byte.Parse(this.g.Text);
            this.item.ColorB = byte.Parse(this.b.Text);

            // New states get an id and the next order value and are added to WorkItemStates before
            // the single SaveChanges; existing ones are just saved.
            if (this.item.Id <= 0)
            {
                this.item.SetNewId();
                this.item.Order = XWorkItemState.GetNewOrder();
                Main.Db.WorkItemStates.Add(this.item);
            }

            Main.Db.SaveChanges();
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SaveAndClose();
            }
            catch (System.Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void SaveAndClose()
        {
            // The license check comes before validation, and a failed validation returns with the
            // dialog still open.
            Main.License.CheckWrite();

            if (this.Validate() == false)
                return;

            this.WriteDb();

            this.DialogResult = true;
            this.Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.editHelper.CancelClose();
            }
            catch (System.Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
    }
} // namespace XPlan
