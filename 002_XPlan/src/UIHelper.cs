/*
 * Static WPF helpers that write Visibility only when it changes, show or collapse text controls
 * depending on whether their text is empty, and find the Window hosting an element.
 */
using System.Windows;
using System.Windows.Media;

using Framework;
using System.Windows.Controls;

namespace XPlan
{
    public class UIHelper
    {
        /// <summary>
        /// The value is written only when it differs, which avoids a redundant dependency-property
        /// set.
        /// </summary>
        public static void SetVisibility(UIElement element, Visibility visibility)
        {
            if(element.Visibility != visibility)
            {
                element.Visibility = visibility;
            }
        }
        public static void MakeVisible(UIElement element)
        {
            if (element.Visibility != Visibility.Visible)
            {
                element.Visibility = Visibility.Visible;
            }
        }

        public static void MakeCollapsed(UIElement element)
        {
            if (element.Visibility != Visibility.Collapsed)
            {
                element.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Decides from the box's current Text, so null and "" both collapse it.
        /// </summary>
        public static void CollapseOnEmpty(TextBox box)
        {
            if (string.IsNullOrEmpty(box.Text))
            {
                UIHelper.MakeCollapsed(box);
            }
            else
            {
                UIHelper.MakeVisible(box);
            }

        }
        /// <summary>
        /// Empty or null text collapses the box and leaves its previous Text in place; otherwise
        /// the box is shown and given the text.
        /// </summary>
        public static void SetOrCollapse(TextBox box, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                UIHelper.MakeCollapsed(box);
            }
            else
            {
                UIHelper.MakeVisible(box);
                box.Text = text;
            }
        }
        public static void SetOrCollapse(TextBlock box, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                UIHelper.MakeCollapsed(box);
            }
            else
            {
                UIHelper.MakeVisible(box);
                box.Text = text;
            }
        }

        #region Window
        /// <summary>
        /// Recurses up the visual tree until a parent is a Window, and returns null when the chain
        /// ends without one.
        /// </summary>
        public static Window GetParentWindow(DependencyObject child)
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null) return null;

            Window parent = parentObject as Window;
            if (parent != null)
                return parent;
            else
                return GetParentWindow(parentObject);
        }
        #endregion
    }
}
