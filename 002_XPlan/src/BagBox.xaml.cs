/*
 * Shows a strip of removable tags. Each Add stores a key and caption in a dictionary and appends a
 * read-only TextBox that shows the caption followed by "X", with the key in its Tag. Releasing the
 * left mouse button over a tag removes both the dictionary entry and the box, then raises Removed,
 * unless the timer restarted by the latest Add is still running. The GetKeys methods read keys
 * from the panel children in display order rather than from the dictionary.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace XPlan
{
    public partial class BagBox : UserControl
    {
        public event EventHandler Removed;
        /// <summary>
        /// Maps each key to its caption and mirrors the TextBoxes in panel; Add and the click
        /// handler change both together.
        /// </summary>
        private Dictionary<object, string> values = new Dictionary<object, string>();
        private TimerEx noClickTimer = new TimerEx(200, false);

        public BagBox()
        {
            InitializeComponent();
        }

        public bool Contains(object key)
        {
            return values.ContainsKey(key);
        }

        public void Add(object key, string caption)
        {
            // Dictionary.Add throws on a duplicate or null key before any box is created, so
            // callers should check Contains first.
            values.Add(key, caption);
            var textBox = new TextBox();
            textBox.Text = caption + "  X";
            textBox.Tag = key;
            textBox.IsReadOnly = true;
            textBox.BorderThickness = new Thickness(1);
            textBox.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
            textBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.FloralWhite);
            textBox.Margin = new Thickness(1);
            textBox.Cursor = Cursors.Hand;
            // Any tag click that arrives while this timer runs is ignored by the handler below.
            noClickTimer.Restart();
            textBox.PreviewMouseLeftButtonUp += TextBox_PreviewMouseLeftButtonUp;
            panel.Children.Add(textBox);
        }

        private void TextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (noClickTimer.IsRunning)
                return;
            var textBox = (TextBox)sender;
            // Tag holds the key set in Add; a click anywhere on the box, not only on the "X",
            // removes it.
            values.Remove(textBox.Tag);
            panel.Children.Remove(textBox);
            if (Removed != null)
                Removed(this, new EventArgs());
        }

        public int Count
        {
            get
            {
                if (values != null)
                    return values.Count;
                else
                    return 0;
            }
        }

        public object[] GetKeys()
        {
            var list = new List<object>();
            // Keys come back in the order the boxes sit in the panel, which is the order they were
            // added.
            foreach (var actor in panel.Children)
                list.Add(((TextBox)actor).Tag);
            return list.ToArray();
        }

        public T[] GetKeys<T>()
        {
            var list = new List<T>();
            // Each Tag is cast to T, so this throws InvalidCastException if any stored key is not
            // a T.
            foreach (var actor in panel.Children)
                list.Add((T)((TextBox)actor).Tag);
            return list.ToArray();
        }

    }
}
