/*
 * Shows a modal window with the PIN and device name of a pending pairing request from an
 * INetServer. Show stores the server and request, closes the splash and starts a poller thread
 * before blocking in ShowDialog. Every 100 ms the poller checks the server and closes the window
 * once no pairing requests are pending. However the window closes, OnClosed skips this request on
 * the server, stops the poller and allows the splash again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for PairingWindow.xaml
    /// </summary>
    public partial class PairingWindow : Window
    {
        PairingRequest request;
        /// <summary>
        /// Read by the poller thread and cancelled in OnClosed, so the poller ends after the window
        /// closes.
        /// </summary>
        System.Threading.CancellationTokenSource pollerCancelSource = new System.Threading.CancellationTokenSource();
        INetServer netServer;
        System.Threading.Thread pollerThread;

        public PairingWindow()
        {
            InitializeComponent();
        }

        public void Show(INetServer netServer, PairingRequest request)
        {
            this.netServer = netServer;
            this.request = request;
            this.pinBox.Text = request.Pin;
            this.deviceBox.Text = request.DeviceName;

            Main.App.CloseSplash();

            // Must start before ShowDialog, which blocks until the window closes.
            this.pollerThread = new System.Threading.Thread(Poller);
            pollerThread.SetApartmentState(System.Threading.ApartmentState.STA);
            this.pollerThread.Start();

            this.ShowDialog();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.Return)
            {
                this.Close();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
            }
        }

        [System.STAThread()]
        protected void Poller()
        {
            while (true)
            {
                // Checked once per 100 ms pass, so the thread exits within about one sleep after
                // the window closes.
                if (this.pollerCancelSource.IsCancellationRequested)
                {
                    return;
                }

                if (!this.netServer.HasPairingRequests)
                {
                    // *** no pending pairing request left
                    this.Dispatcher.Invoke(() => this.Close());
                    return;
                }

                System.Threading.Thread.Sleep(100);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Runs on every close path, whether by Return, Escape, the cancel button or the
            // poller.
            this.netServer.SkipPairingRequest(this.request.ClientId);
            this.pollerCancelSource.Cancel();

            Main.App.AllowSplash();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
