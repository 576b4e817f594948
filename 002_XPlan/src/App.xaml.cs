/*
 * Starts the application: it waits briefly for any other process of the same name to exit,
 * connects prompt and notification events to the splash screen, parses the command line,
 * initializes the shared Main state and runs the main window as a modal dialog. The splash is
 * shown only until initialization finishes. It is hidden whenever a prompt is about to appear and
 * brought back afterwards. Every exit path from startup ends in Close, which closes Main, logs,
 * and shuts down the dispatcher and the application.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using Framework;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static License.LicenseGroup allowedGroups = License.LicenseGroup.All;
        protected bool alreadyRunning;

        public static CommandLineParameters CommandLineArgs = new CommandLineParameters();

        private System.Windows.SplashScreen splash;
        protected bool initialized;

        protected override void OnStartup(StartupEventArgs e)
        {
            int processId = Process.GetCurrentProcess().Id;
            var TryNumber = 0;

            // Adding this resource key turns off the opening animation of menu popups for the
            // whole application.
            Resources.Add(SystemParameters.MenuPopupAnimationKey, PopupAnimation.None);

            // The count includes this process, so more than one means another instance is running;
            // it is polled every 100 ms, and after ten waits (about one second) startup gives up
            // with a warning.
            while (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                if (TryNumber >= 10)
                {
                    CloseSplash();
                    XPlan.Main.Prompt.ShowWarning("XPlan is already running.");
                    Close();
                    return;
                }
                TryNumber++;
                System.Threading.Thread.Sleep(100);
            }
            // Prompts from both sources close the splash before they show and restore it
            // afterwards, so a dialog is not hidden behind the splash image.
            Notifications.Notifying += new EventHandler(Notifications_Notifying);
            Notifications.Notified += new EventHandler(Notifications_Notified);
            XPlan.Main.Prompt.Notifying += new EventHandler(Notifications_Notifying);
            XPlan.Main.Prompt.Notified += new EventHandler(Notifications_Notified);

            // Must run before Lab is read below and before AllowSplash reads NoSplash.
            CommandLineArgs.Init();

            XPlan.Main.IsSequenceConfigAvailable = CommandLineArgs.Lab;

            AllowSplash();

            base.OnStartup(e);

            try
            {
                // Registered before Main.Init so that failures during initialization, and later
                // during the run, are logged and reported.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                if (!XPlan.Main.Init())
                {
                    Close();
                    return;
                }

                var main = new MainWindow();
                XPlan.Main.Log.LogStep(LogLevel.Debug, "Main window created.");

                // finish inicialization
                initialized = true;
                // Because initialized is set just above, later AllowSplash calls, such as those
                // from Notified, do nothing, so the splash stays closed once the main window is
                // up.
                XPlan.Main.Log.LogStep(LogLevel.Debug, "Closing splash...");
                CloseSplash();
                XPlan.Main.Log.LogStep(LogLevel.Debug, "Showing main dialog...");
                // ShowDialog blocks until the main window closes; the finally block then shuts the
                // application down.
                main.ShowDialog();
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation ends startup without an error prompt; the finally block still runs
                // Close.
                return;
            }
            catch (Exception ex)
            {
                // The null check lets the error still be shown when no log is available.
                if (XPlan.Main.Log != null)
                {
                    XPlan.Main.Log.LogCriticalException(ex);
                }
                CloseSplash();
                XPlan.Main.Prompt.ShowError(ex);
            }
            finally
            {
                Close();
            }

        }
        private void Close()
        {
            XPlan.Main.Close();
            if (XPlan.Main.Log != null) XPlan.Main.Log.Log(LogType.Info, 102, LogLevel.Tech, "XPlan closed.");
            CloseSplash();
            // Stops the dispatcher before Shutdown ends the application.
            Dispatcher.InvokeShutdown();
            Shutdown();
        }

        //----- Notifications & Splash manipulation -------------
        private void Notifications_Notified(object sender, EventArgs e)
        {
            try
            {
                AllowSplash();
            }
            catch
            {
                // If re-showing the splash throws, the splash is dropped so later CloseSplash
                // calls skip it.
                splash = null;
            }
        }
        private void Notifications_Notifying(object sender, EventArgs e)
        {
            CloseSplash();
        }
        public void AllowSplash()
        {
            // No splash is shown when it is disabled on the command line, after startup has
            // finished, or while one is already showing.
            if (CommandLineArgs.NoSplash || initialized || splash != null) return;

            try
            {
                splash = new System.Windows.SplashScreen("Images/Splash.png");
                // Show(false) keeps the splash open until CloseSplash closes it explicitly.
                splash.Show(false);
            }
            catch
            {
                splash = null;
            }
        }
        public void CloseSplash()
        {
            if (splash == null) return;
            try
            {
                // Fades out over 200 ms; the reference is cleared even if Close throws, so a
                // failed splash is never retried.
                splash.Close(TimeSpan.FromMilliseconds(200));
                splash = null;
            }
            catch
            {
                splash = null;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            CloseSplash();
            base.OnExit(e);
        }
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (XPlan.Main.Log != null)
            {
                Exception ex = e.ExceptionObject as Exception;
                if (XPlan.Main.Log != null)
                {
                    XPlan.Main.Log.LogCriticalException(ex);
                }
            }
            XPlan.Main.Prompt.ShowError((Exception)e.ExceptionObject);
        }
    }
}
