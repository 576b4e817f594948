/*
 * Downloads one file from sourceUrl into destinationDirectory while a modal window shows progress,
 * and returns whether it succeeded, was cancelled or failed. Show starts the download from the
 * Loaded event, which runs it on a worker thread. Byte counts from that thread reach the progress
 * bar through the dispatcher. The cancel button signals a shared token, which the download loop
 * checks after each chunk. The window refuses to close until a result has been recorded.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace XPlan
{
    public partial class DownloadWindow : Window
    {
        /// <summary>
        /// Both fields must be set before calling Show, because Download reads them on the worker
        /// thread.
        /// </summary>
        public string sourceUrl;        
        public string destinationDirectory;

        private Task task;
        private CancellationTokenSource cts;
        private CancellationToken token;
        private DownloadWindowResult res;

        public DownloadWindow()
        {
            InitializeComponent();
            cts = new CancellationTokenSource();
            token = cts.Token;
        }

        /// <summary>
        /// ShowDialog blocks until Loaded finishes and calls Close, so res holds the final outcome
        /// when it returns.
        /// </summary>
        public DownloadWindowResult Show()
        {
            Main.App.CloseSplash();
            this.Loaded += DownloadWindow_Loaded;
            ShowDialog();
            return res;
        }

        private async void DownloadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {                
                // Runs the blocking network read off the UI thread. Exceptions from Download,
                // including cancellation, are rethrown here at the await.
                await Task.Run(() => { Download(); });
                res = DownloadWindowResult.Downloaded;
            }
            catch (OperationCanceledException)
            {
                res = DownloadWindowResult.Canceled;
                MessageBox.Show("Download cancelled.");
            }
            catch (Exception ex)
            {
                res = DownloadWindowResult.Error;
                MessageBox.Show(ex.Message);
            }
            // res is always set before this call, so OnClosing lets the window close.
            Close();
        }

        private void Download()
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(sourceUrl);
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();

            Stream webStream = webResponse.GetResponseStream();
            long responseSize = webResponse.ContentLength;
            MemoryStream memoryStream = new MemoryStream();
            byte[] buffer = new byte[1024];

            // ContentLength is -1 when the server sends no length; the loop then reads until the
            // stream ends. With a length of 0 the loop does not run.
            while (responseSize < 0 || memoryStream.Length < responseSize)
            {
                int bytesSize = webStream.Read(buffer, 0, buffer.Length);
                if (bytesSize <= 0)
                {
                    break;
                }

                memoryStream.Write(buffer, 0, bytesSize);
                if (responseSize > 0)
                {
                    // Integer percentage: 51200 of 102400 bytes gives 50.
                    UpdateProgress(memoryStream.Length * 100 / responseSize);
                }
                token.ThrowIfCancellationRequested();
            }

            // The file name is the last segment of the final response URI, so redirects decide the
            // name. The whole body sits in memory until this write.
            string fileName = webResponse.ResponseUri.Segments[webResponse.ResponseUri.Segments.Length - 1];
            string path = Path.Combine(destinationDirectory, fileName);
            File.Delete(path);
            File.WriteAllBytes(path, memoryStream.ToArray());
        }

        private void UpdateProgress(float progress)
        {
            // Invoke is needed because this runs on the worker thread, and only the UI thread may
            // touch progressBar.
            this.Dispatcher.Invoke(() => { progressBar.Value = progress; });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Blocks closing with the title bar while the download is still running. Cancelling
            // must go through the cancel button.
            if (res == DownloadWindowResult.None)
            {
                e.Cancel = true;
            }
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Main.App.AllowSplash();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {                
                // Cancel only signals the token. The download then stops at its next chunk, and
                // Loaded records Canceled.
                if (cts != null && Main.Prompt.AskConfirmation("Do you want to cancel the download?"))
                {
                    cts.Cancel();                    
                }
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
    }
}
