/*
 * Remembers each window's state, position and size in LocalSettings, keyed by the window's type
 * name, so all instances of one window class share the values. The constructor hooks three events.
 * SourceInitialized restores state, position and size and sets the icon, Loaded applies the saved
 * size again, and Closing stores the current values. The helper must be created before the window
 * initializes its source, as the forms here do right after InitializeComponent.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace XPlan
{
    public class WindowHelper
    {
        private Window window;
        private string appName;
        private string windowName;
        private Properties.Settings settings = Main.Settings;

        public WindowHelper(Window window)
        {
            this.window = window;
            this.window.Closing += new CancelEventHandler(Window_Closing);
            this.window.SourceInitialized += new EventHandler(Window_SourceInitialized);
            this.window.Loaded += new RoutedEventHandler(Window_Loaded);

            this.appName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            this.windowName = window.GetType().Name;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitSize(false);
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            InitWindowState();
            InitPosition();
            InitSize(true);

            // Every window this helper manages gets its icon from ResourcesHelper.
            this.window.Icon = ResourcesHelper.GetImageSource(ResourceImage.Icon);
        }

        private void InitPosition()
        {
            // Missing or negative saved coordinates leave the window where WPF places it; for
            // example, a saved Left of -8 is ignored.
            int? left = LocalSettings.GetWindowInt(this.windowName, "Left");
            if (left != null && left.Value >= 0)
            {
                this.window.Left = left.Value;
            }

            int? top = LocalSettings.GetWindowInt(this.windowName, "Top");
            if (top != null && top.Value >= 0)
            {
                this.window.Top = top.Value;
            }
        }

        /// <summary>
        /// Dimensions that SizeToContent controls are skipped: Width or WidthAndHeight blocks the
        /// width, and Height or WidthAndHeight blocks the height. Missing or zero saved values are
        /// also ignored.
        /// </summary>
        private void InitSize(bool pre)
        {
            if (this.window.SizeToContent != System.Windows.SizeToContent.WidthAndHeight && this.window.SizeToContent != System.Windows.SizeToContent.Width)
            {
                var width = LocalSettings.GetWindowInt(this.windowName, "Width");
                if (width.HasValue && width.Value > 0)
                {
                    // With pre true, a saved width of 500 is applied as 501, and Loaded then
                    // applies 500.
                    this.window.Width = width.Value + (pre ? 1 : 0);
                }
            }

            if (this.window.SizeToContent != System.Windows.SizeToContent.WidthAndHeight && this.window.SizeToContent != System.Windows.SizeToContent.Height)
            {
                var height = LocalSettings.GetWindowInt(this.windowName, "Height");
                if (height.HasValue && height.Value > 0)
                {
                    this.window.Height = height.Value + (pre ? 1 : 0);
                }
            }
        }

        private void InitWindowState()
        {
            var state = LocalSettings.GetWindowState(this.windowName);
            // The comparison ignores case, so the "Maximized" written by Window_Closing matches;
            // null or any other text restores Normal.
            if (state != null && state != null && String.Compare(state, "maximized", true) == 0)
            {
                window.WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                window.WindowState = System.Windows.WindowState.Normal;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (window.WindowState == WindowState.Maximized)
            {
                LocalSettings.SetWindowState(this.windowName, "Maximized");
            }
            else
            {
                LocalSettings.SetWindowState(this.windowName, "Normal");
            }

            // Positions and sizes are truncated to whole numbers; for example, a Left of 120.7 is
            // stored as 120.
            LocalSettings.SetWindowInt(this.windowName, "Left", (int)(this.window.Left));
            LocalSettings.SetWindowInt(this.windowName, "Top", (int)(this.window.Top));

            LocalSettings.SetWindowInt(this.windowName, "Width", (int)(this.window.Width));
            LocalSettings.SetWindowInt(this.windowName, "Height", (int)(this.window.Height));
        }
    }
} // namespace XPlan
