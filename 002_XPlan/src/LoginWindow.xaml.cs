/*
 * Modal startup-password prompt. Show closes the splash, blocks until the window closes and
 * returns whether the entered password matched the stored startup password. Closing the window
 * allows the splash again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace XPlan
{
    /// <summary>
    /// LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Stays false unless the OK handler sees a matching password, so closing through Cancel,
        /// the title bar or too many failures returns false.
        /// </summary>
        private bool res;
        private int failCount;

        public LoginWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// show
        /// </summary>
        /// <returns></returns>
        public new bool Show()
        {
            Main.App.CloseSplash();

            this.invalidPasswordWarning.Visibility = Visibility.Hidden;
            this.passwordBox.Focus();
            this.ShowDialog();
            return this.res;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            Main.App.AllowSplash();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (passwordBox.Password != StoreSettings.StartupPassword)
            {
                this.invalidPasswordWarning.Visibility = Visibility.Visible;
                failCount++;
                res = false;
                // After the tenth wrong password the window closes with res false. The count lives
                // only for this window instance.
                if (failCount >= 10)
                    this.Close();
            }
            else
            {
                this.invalidPasswordWarning.Visibility = Visibility.Hidden;
                res = true;
                this.Close();
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.res = false;
            this.Close();
        }
    }
}
