/*
 * A column header that shows a label on a given background with an item count beneath it. The
 * Count setter makes the label bold and hides the number whenever the count is zero or less.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for KanbanColumnHeader.xaml
    /// </summary>
    public partial class KanbanColumnHeader : UserControl
    {
        public KanbanColumnHeader(object key, string label, Brush background)
        {
            InitializeComponent();
            this.Key = key;
            this.Background = background;
            // Turning off drops on the header and on both text blocks keeps them from being drop
            // targets while cards are dragged.
            this.AllowDrop = false;
            this.nameLabel.Text = label;
            this.nameLabel.Padding = new Thickness(8, 4, 8, 0);            
            this.nameLabel.AllowDrop = false;
            this.countLabel.Padding = new Thickness(8, 4, 8, 4);
            this.countLabel.Text = "0";
            this.countLabel.AllowDrop = false;
        }

        public string Label
        {
            get { return this.nameLabel.Text; }
            set { this.nameLabel.Text = value; }
        }

        /// <summary>
        /// This is a key supplied by the caller and stored as given. Nothing in this class reads
        /// it.
        /// </summary>
        public object Key;

        private int count = 0;

        public int Count
        {
            get
            {
                return this.count;
            }
            set
            {
                this.count = value;
                // For example, a Count of 3 gives a bold label with "3", while 0 or a negative
                // value gives normal weight and empty count text. The constructor's initial "0"
                // therefore disappears after the first set.
                this.nameLabel.FontWeight = this.Count > 0 ? FontWeights.Bold : FontWeights.Normal;
                this.countLabel.Text = (this.count > 0) ? this.count.ToString() : "";
            }
        }
    }
}
