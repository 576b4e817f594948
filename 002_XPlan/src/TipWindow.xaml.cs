/*
 * Shows the single tip panel that matches Tip in a modal dialog and reports whether the user
 * dismissed it, chose to read it now, or deferred it. The read-it-now button exists only for the
 * overview tip. Any close other than the two click handlers counts as RemindMeLater. The splash
 * screen is closed before showing and allowed again once the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace XPlan
{
    /// <summary>
    /// Interaction logic for TipWindow.xaml
    /// </summary>
    public partial class TipWindow : Window
    {
        public Tip Tip;
        /// <summary>
        /// The click handlers set this just before DialogResult, and Show reads it only when
        /// ShowDialog returns true.
        /// </summary>
        private TipWindowResult res;

        public TipWindow()
        {
            InitializeComponent();
        }

        public TipWindowResult Show()
        {
            Main.App.CloseSplash();

            if(this.Tip == Tip.RightClick)
            {
                rightClickTip.Visibility = Visibility.Visible;
            }
            else
            {
                rightClickTip.Visibility = Visibility.Collapsed;
            }

            if (this.Tip == Tip.Firewall)
            {
                firewallTip.Visibility = Visibility.Visible;
            }
            else
            {
                firewallTip.Visibility = Visibility.Collapsed;
            }

            if (this.Tip == Tip.Overview)
            {
                overviewTip.Visibility = Visibility.Visible;
            }
            else
            {
                overviewTip.Visibility = Visibility.Collapsed;
            }

            if (this.Tip == Tip.Overview)
            {
                readItNowButton.Visibility = Visibility.Visible;
            }
            else
            {
                readItNowButton.Visibility = Visibility.Collapsed;
            }

            // Escape or the remind-me-later button closes the dialog without a true result, and
            // Enter triggers read-it-now when it is shown, otherwise got-it.
            remindMeLaterButton.IsCancel = true;
            if(readItNowButton.Visibility == Visibility.Visible)
            {
                readItNowButton.IsDefault = true;
            }
            else
            {
                gotItButton.IsDefault = true;
            }

            if(this.ShowDialog() == true)
            {
                return res;
            }

            // Reached by any close not made through the got-it or read-it-now handlers.
            return TipWindowResult.RemindMeLater;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            Main.App.AllowSplash();
        }

        /// <summary>
        /// Setting DialogResult closes the dialog and makes ShowDialog return true, so res must be
        /// assigned first.
        /// </summary>
        private void gotItButton_Click(object sender, RoutedEventArgs e)
        {
            res = TipWindowResult.GotIt;
            this.DialogResult = true;
        }

        private void readItNowButton_Click(object sender, RoutedEventArgs e)
        {
            res = TipWindowResult.ReadItNow;
            this.DialogResult = true;
        }
    }
}
