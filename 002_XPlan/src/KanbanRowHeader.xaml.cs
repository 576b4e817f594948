/*
 * Builds the header cell for one Kanban row and stores its index, grouping and key. It shows
 * either a rating gauge or a text label with the display string, depending on how the current
 * grouping's priority field is stored. The Count setter updates the count label and the label's
 * weight afterward.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace XPlan
{
    public partial class KanbanRowHeader : UserControl
    {
        public int Index = 0;
        public object Key;
        public ViewGrouping Grouping { get; }

        public KanbanRowHeader(int rowIndex, ViewGrouping grouping, object key, string display)
        {
            InitializeComponent();

            Index = rowIndex;
            Grouping = grouping;
            Key = key;

            Background = SystemColors.ControlBrush;
            AllowDrop = false;

            // The gauge is used only when the grouping's matching StoreSettings field is in Level
            // mode; any other grouping uses the text label.
            bool isRating = false;
            if (Grouping == ViewGrouping.Importance && StoreSettings.ImportanceField == PriorityFieldMode.Level)
            {
                isRating = true;
            } else if (Grouping == ViewGrouping.Need && StoreSettings.NeedField == PriorityFieldMode.Level)
            {
                isRating = true;
            } else if (Grouping == ViewGrouping.Urgency && StoreSettings.UrgencyField == PriorityFieldMode.Level)
            {
                isRating = true;
            }

            if (isRating)
            {
                ratingGauge.Visibility = Visibility.Visible;
                ratingGauge.Padding = new Thickness(8, 4, 8, 0);
                nameLabel.Visibility = Visibility.Collapsed;
                // A null key leaves the gauge empty; otherwise Convert.ToByte turns it into the
                // value, e.g. key 3 gives 3, and throws for numbers outside 0 to 255.
                ratingGauge.Value = key == null ? (byte?)null : Convert.ToByte(key);
            }
            else
            {
                ratingGauge.Visibility = Visibility.Collapsed;
                nameLabel.Visibility = Visibility.Visible;
                nameLabel.Text = display ?? "";
                nameLabel.Padding = new Thickness(8, 4, 8, 0);
                nameLabel.AllowDrop = false;
            }

            countLabel.Padding = new Thickness(8, 4, 8, 4);
            // Shows "0" until Count is first set, after which zero or less shows blank.
            countLabel.Text = "0";
            countLabel.FontSize -= 1;
            countLabel.AllowDrop = false;
        }

        private int count = 0;

        public int Count
        {
            get { return count; }
            set
            {
                count = value;
                // Bold marks rows holding at least one item.
                nameLabel.FontWeight = Count > 0 ? FontWeights.Bold : FontWeights.Normal;
                countLabel.Text = count > 0 ? count.ToString() : "";
            }
        }
    }
}
