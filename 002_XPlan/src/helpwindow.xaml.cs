/*
 * Hosts a browser control that shows local HTML help pages from the Docs folder beside the
 * application. The caller sets HelpTitle, fileName and homeFileName, then calls Update, which
 * applies the title and navigates. Links that leave the local file system open in the system's
 * default handler instead. The back, forward and home buttons follow the browser's own history.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Diagnostics;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : Window
    {
        /// <summary>
        /// Set these three fields before calling Update, which reads them. The home button reuses
        /// Update by overwriting HelpTitle and fileName.
        /// </summary>
        public string HelpTitle;
        public string fileName;
        public string homeFileName;
        protected WindowHelper helper;

        public HelpWindow()
        {
            this.InitializeComponent();
            helper = new WindowHelper(this);
        }

        public void Update()
        {
            this.Title = HelpTitle;
            homeButton.IsEnabled = !String.IsNullOrEmpty(homeFileName);
            // The path is the application base directory plus Docs and the file name. For example,
            // base "C:\App\" with "Index.html" gives "C:\App\Docs\Index.html".
            string htmlUri = AppDomain.CurrentDomain.BaseDirectory + "Docs" + System.IO.Path.DirectorySeparatorChar + fileName;
            this.browser.Navigate(htmlUri);
        }

        private void browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Only file: URIs stay inside the help window. Any other scheme is cancelled here and
            // passed to the shell.
            if (e.Uri.ToString().StartsWith("file:", StringComparison.InvariantCultureIgnoreCase))
                return;

            e.Cancel = true;
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }

        private void browser_Navigated(object sender, NavigationEventArgs e)
        {
            // Runs after every navigation so the back and forward buttons match the browser
            // history.
            this.prevButton.IsEnabled = this.browser.CanGoBack;
            this.nextButton.IsEnabled = this.browser.CanGoForward;
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.browser.CanGoForward)
                    this.browser.GoForward();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex.Message);
            }
        }

        private void prevButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.browser.CanGoBack)
                    this.browser.GoBack();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Resets the title to "XPlan" and loads the home file. The home button is disabled in
        /// Update when homeFileName is empty.
        /// </summary>
        private void homeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.HelpTitle = "XPlan";
                this.fileName = homeFileName;
                this.Update();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex.Message);
            }
        }
    }
}
