/*
 * Builds and runs a colour picker from a list of channel steps. Compile makes one WrapPanel row
 * per red step, holding swatches for the combinations with that red value, and records every
 * swatch colour in colors. Clicking a swatch, or setting Value, stores the colour and raises
 * Changed. IsValueIncluded and IsIncluded check against the recorded colours by red, green and
 * blue only, and both return false before Compile has run.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for DiscretePalette.xaml
    /// </summary>
    public partial class DiscretePalette : UserControl
    {
        public event EventHandler Changed;

        private Color? value;
        private List<Color> colors;

        public DiscretePalette()
        {
            InitializeComponent();
        }

        public Color? Value
        {
            get { return value; }
            set
            {
                // Changed is raised on every set, even when the new value equals the old one.
                this.value = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Example with steps {0, 255}: row 0 holds (0,0,0), then (0,0,255), (0,255,0),
        /// (0,255,255); row 255 holds (255,255,255), then (255,0,0), (255,0,255), (255,255,0). That
        /// is eight swatches, or n cubed for n distinct steps. Duplicate steps produce duplicate
        /// swatches.
        /// </summary>
        public void Compile(byte[] steps)
        {
            colors = new List<Color>();
            foreach (byte r in steps)
            {
                var p = new WrapPanel();
                p.Orientation = Orientation.Horizontal;
                // The gray of this row goes first, and IsGray skips it in the inner loops so it is
                // not added twice.
                AddColor(p, r, r, r);
                foreach (byte g in steps)
                    foreach (byte b in steps)
                        if (!IsGray(r, g, b))
                            AddColor(p, r, g, b);
                palette.Children.Add(p);
            }
        }

        protected bool IsGray(byte r, byte g, byte b)
        {
            return ((r == g) && (g == b));
        }

        protected void AddColor(WrapPanel p, byte r, byte g, byte b)
        {
            var c = new TextBox();
            c.Cursor = Cursors.Hand;
            c.Height = 20;
            c.Width = 20;
            c.IsReadOnly = true;
            // Color.FromRgb gives full alpha, so every swatch and recorded colour is opaque.
            c.Background = new SolidColorBrush(Color.FromRgb(r, g, b));
            c.ToolTip = "RGB: " + r.ToString() + ", " + g.ToString() + ", " + b.ToString();
            // The colour is kept in Tag so the click handler can read it back without parsing the
            // tooltip.
            c.Tag = Color.FromRgb(r, g, b);
            c.PreviewMouseLeftButtonUp += ColorBox_PreviewMouseLeftButtonUp;
            p.Children.Add(c);
            colors.Add(Color.FromRgb(r, g, b));
        }

        public bool IsValueIncluded()
        {
            if (colors == null)
                return false;
            if (!value.HasValue)
                return false;
            foreach (var c in colors)
                if ((c.R == value.Value.R) && (c.G == value.Value.G) && (c.B == value.Value.B))
                    return true;
            return false;
        }

        public bool IsIncluded(byte r, byte g, byte b)
        {
            if (colors == null)
                return false;
            foreach (var c in colors)
                if ((c.R == r) && (c.G == g) && (c.B == b))
                    return true;
            return false;
        }

        private void ColorBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var p = (TextBox)sender;
            // Assigns the field directly, then raises Changed just as the Value setter does.
            value = (Color)p.Tag;
            OnChanged();
        }

        protected void OnChanged()
        {
            Changed?.Invoke(this, new EventArgs());
        }

    }
}
