/*
 * Drives a five-shape rating control. Clicking a shape sets Value to that shape's position unless
 * IsReadOnly is set. The Value setter checks the number and then repaints every shape: a rating of
 * n fills shapes 1 to n with one shared brush whose color depends on n, blanks the rest, and gives
 * shapes 1 to n the darker outline. Tip texts live in each shape's tooltip, and when the tip label
 * is shown the setter copies the matching tip into it.
 */
using System;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace XPlan
{
    public partial class RatingGauge
    {
        // -----------------------------------------------------------------------
        // Members
        // -----------------------------------------------------------------------

        // Variables
        private bool tipLabelVisible;
        /// <summary>
        /// Fill for every shape while no rating is set; brushEmpty fills the unselected shapes once
        /// a rating exists.
        /// </summary>
        private Brush brushVoid = new SolidColorBrush(Colors.White);
        private Brush brushEmpty = new SolidColorBrush(Colors.White);
        /// <summary>
        /// Per-level fills at half opacity (alpha 128). The brush for level n is applied to all
        /// selected shapes, so the whole bar changes color with the rating, from green at 1 and 2
        /// through yellow and orange to red at 5.
        /// </summary>
        private Brush brush1 = new SolidColorBrush(Color.FromArgb(128, 0, 255, 0));
        private Brush brush2 = new SolidColorBrush(Color.FromArgb(128, 0, 255, 0));
        private Brush brush3 = new SolidColorBrush(Color.FromArgb(128, 255, 255, 0));
        private Brush brush4 = new SolidColorBrush(Color.FromArgb(128, 255, 128, 0));
        private Brush brush5 = new SolidColorBrush(Color.FromArgb(128, 255, 0, 0));
        private Brush stroke = new SolidColorBrush(Colors.DarkGray);
        private Brush selectedStroke = new SolidColorBrush(Colors.Black);


        // -----------------------------------------------------------------------
        // Methods
        // -----------------------------------------------------------------------

        // Constructor
        public RatingGauge()
        {
            InitializeComponent();

            // Each shape's handler writes a fixed rating; PreviewMouseUp is the tunneling variant,
            // raised before the bubbling MouseUp.
            rating1.PreviewMouseUp += Rating1_MouseUp;
            rating2.PreviewMouseUp += Rating2_MouseUp;
            rating3.PreviewMouseUp += Rating3_MouseUp;
            rating4.PreviewMouseUp += Rating4_MouseUp;
            rating5.PreviewMouseUp += Rating5_MouseUp;

            // Starts unrated with every shape blank; Required is still false here, so the null
            // passes the setter's check.
            Value = null;
        }

        // Events
        private void Rating1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The setter throws on invalid input, but these handlers only pass 1 to 5; any
            // exception it raises is swallowed, so a click never lets one escape into the WPF
            // event loop.
            try
            {
                if (!IsReadOnly)
                {
                    Value = 1;
                }
            }
            catch
            {
            }
        }

        private void Rating2_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!IsReadOnly)
                {
                    Value = 2;
                }
            }
            catch
            {
            }
        }

        private void Rating3_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!IsReadOnly)
                {
                    Value = 3;
                }
            }
            catch
            {
            }
        }

        private void Rating4_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!IsReadOnly)
                {
                    Value = 4;
                }
            }
            catch
            {
            }
        }

        private void Rating5_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!IsReadOnly)
                {
                    Value = 5;
                }
            }
            catch
            {
            }
        }


        // -----------------------------------------------------------------------
        // Accessors
        // -----------------------------------------------------------------------

        // Properties
        public bool Required;
        /// <summary>
        /// Checked only by the click handlers; code can still assign Value while this is true.
        /// </summary>
        public bool IsReadOnly { get; set; }

        public bool IsTipLabelVisible
        {
            get
            {
                return tipLabelVisible;
            }

            set
            {
                tipLabelVisible = value;
                // Collapsed rather than Hidden, so the label takes no layout space when off.
                // Showing the label does not refresh its text; the text updates on the next Value
                // assignment.
                tipDisplay.Visibility = tipLabelVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private byte? value;
        public byte? Value
        {
            set
            {
                // Null is rejected only when Required is true; otherwise null means unrated.
                if (!value.HasValue && Required)
                {
                    throw new ArgumentNullException("Rating value cannot be null.");
                }

                // Lifted comparisons on a null byte? are false, so null passes this range check.
                // Only 0 and 6 to 255 throw, leaving the stored value and shapes unchanged.
                if ((value < 1) || (value > 5))
                {
                    throw new ArgumentOutOfRangeException("Invalid rating value.");
                }

                // Stored before repainting. For 3, shapes 1 to 3 get brush3, shapes 4 and 5 get
                // brushEmpty, strokes 1 to 3 turn black and the label shows Tip3.
                this.value = value;

                if (!value.HasValue)
                {
                    rating1.Fill = brushVoid;
                    rating2.Fill = brushVoid;
                    rating3.Fill = brushVoid;
                    rating4.Fill = brushVoid;
                    rating5.Fill = brushVoid;
                }
                else if (value == 1)
                {
                    rating1.Fill = brush1;
                    rating2.Fill = brushEmpty;
                    rating3.Fill = brushEmpty;
                    rating4.Fill = brushEmpty;
                    rating5.Fill = brushEmpty;
                }
                else if (value == 2)
                {
                    rating1.Fill = brush2;
                    rating2.Fill = brush2;
                    rating3.Fill = brushEmpty;
                    rating4.Fill = brushEmpty;
                    rating5.Fill = brushEmpty;
                }
                else if (value == 3)
                {
                    rating1.Fill = brush3;
                    rating2.Fill = brush3;
                    rating3.Fill = brush3;
                    rating4.Fill = brushEmpty;
                    rating5.Fill = brushEmpty;
                }
                else if (value == 4)
                {
                    rating1.Fill = brush4;
                    rating2.Fill = brush4;
                    rating3.Fill = brush4;
                    rating4.Fill = brush4;
                    rating5.Fill = brushEmpty;
                }
                else if (value == 5)
                {
                    rating1.Fill = brush5;
                    rating2.Fill = brush5;
                    rating3.Fill = brush5;
                    rating4.Fill = brush5;
                    rating5.Fill = brush5;
                }

                // For null every comparison is false, so all outlines revert to the gray stroke.
                rating1.Stroke = (value >= 1) ? selectedStroke : stroke;
                rating2.Stroke = (value >= 2) ? selectedStroke : stroke;
                rating3.Stroke = (value >= 3) ? selectedStroke : stroke;
                rating4.Stroke = (value >= 4) ? selectedStroke : stroke;
                rating5.Stroke = (value >= 5) ? selectedStroke : stroke;

                if (IsTipLabelVisible)
                {
                    // A missing tip shows as empty text, while a null value shows three dashes.
                    if (value == 1)
                        tipDisplay.Content = Tip1 ?? "";
                    else if (value == 2)
                        tipDisplay.Content = Tip2 ?? "";
                    else if (value == 3)
                        tipDisplay.Content = Tip3 ?? "";
                    else if (value == 4)
                        tipDisplay.Content = Tip4 ?? "";
                    else if (value == 5)
                        tipDisplay.Content = Tip5 ?? "";
                    else
                        tipDisplay.Content = "---";
                }

            }

            get
            {
                return value;
            }

        }

        public string Tip1
        {
            get
            {
                // Tips are kept on the shapes' ToolTip properties, so hovering a shape shows its
                // text without extra code.
                return (string)rating1.ToolTip;
            }

            set
            {
                rating1.ToolTip = value;
            }

        }
        public string Tip2
        {
            get
            {
                return (string)rating2.ToolTip;
            }

            set
            {
                rating2.ToolTip = value;
            }
        }
        public string Tip3
        {
            get
            {
                return (string)rating3.ToolTip;
            }

            set
            {
                rating3.ToolTip = value;
            }
        }
        public string Tip4
        {
            get
            {
                return (string)rating4.ToolTip;
            }

            set
            {
                rating4.ToolTip = value;
            }

        }
        public string Tip5
        {
            get
            {
                return (string)rating5.ToolTip;
            }

            set
            {
                rating5.ToolTip = value;
            }

        }
    }
}
