/*
 * Shared dialog actions: a failed validation shows its message and focuses the offending control,
 * and cancel sets DialogResult false before closing.
 */
using System.Windows;
using System.Windows.Controls;

namespace XPlan
{
    public class WindowEditHelper
    {
        private Window window;

        public WindowEditHelper(Window window)
        {
            this.window = window;
        }

        public void OnValidationFailed(Control control, string message)
        {
            Main.Prompt.ShowError(message);
            control.Focus();
        }

        public void CancelClose()
        {
            this.window.DialogResult = false;
            this.window.Close();
        }
    }
} // namespace XPlan
