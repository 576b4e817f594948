using System;
using System.Threading;

namespace XPlan
{
    public class PairingUIManager
    {
        public void Init(INetServer netServer)
        {
            this.netServer = netServer;
            // WPF windows need a single-threaded apartment, so the monitor opens its windows on
            // its own STA thread.
            pairingMonitor = new Thread(PairingMonitor);
            pairingMonitor.SetApartmentState(ApartmentState.STA);
            pairingMonitor.Start();
        }

        public void Terminate()
        {
            cancelSource.Cancel();
            // An open pairing window blocks the monitor thread until it closes.
            PairingWindow window = pairingWindow;
            if (window != null)
                window.Dispatcher.BeginInvoke(new Action(window.Close));
            // While loops are not good, but in this case we really have to wait for the thread to terminate. Otherwise when accessing
            // the network interface, exceptions occur.
            while (pairingMonitor.IsAlive)
            {
                Thread.Sleep(10);
            }
        }

        [STAThread]
        private void PairingMonitor()
        {
            try
            {
                // Polls every 100 ms. Each pass opens a window for only the first pending request.
                while (!cancelSource.IsCancellationRequested)
                {
                    // A request skipped meanwhile, or a failing window, must not end the monitor.
                    try
                    {
                        if (netServer.HasPairingRequests)
                        {
                            PairingRequest[] pairingRequests = netServer.PairingRequests;

                            pairingWindow = new PairingWindow();
                            pairingWindow.Show(netServer, pairingRequests[0]);
                            pairingWindow = null;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    Thread.Sleep(100);
                }
            }
            catch (OperationCanceledException)
            {
                // Ok, this is good.
            }
            catch (Exception)
            {
            }
        }

        private Thread pairingMonitor;
        private PairingWindow pairingWindow;
        /// <summary>
        /// Created once per instance, so after Terminate cancels it this instance cannot be started
        /// again. NetManager creates a new one on each Init.
        /// </summary>
        private CancellationTokenSource cancelSource = new CancellationTokenSource();
        private INetServer netServer;
    }
}
