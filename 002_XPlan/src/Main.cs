/*
 * Holds the application's shared services as static members and runs startup in Init. Init sets up
 * logging, loads and checks the license (possibly showing the about window as a reminder), then
 * opens the database, checks the clock against stored edit dates, handles upgrades and an optional
 * startup password, and starts mobile sync. The database accessors dereference dbManager or Db,
 * which only Init assigns, so Init must run first. NetInitSmart and Close manage the one
 * NetManager according to the MobileSync setting.
 */
using System;
using System.Linq;
using System.Windows;
using Framework;
using License;
using XPlan.Cryptography;
using XPlan.Properties;

namespace XPlan {
    class Main {
        public static XPlan.Properties.Settings Settings = XPlan.Properties.Settings.Default;
        public static App App => (App)Application.Current;
        public static PromptManager Prompt = new PromptManager();

        public static LicenseManager License;
        public static DatabaseContext Db;
        private static DatabaseManager dbManager;
        private static NetManager netManager;

        public static bool IsSequenceConfigAvailable = false;

        public static CustomLogManager Log = null;

        public static bool Init() {
            System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.SustainedLowLatency;

            Log = new CustomLogManager(IOHelper.GetLogDirectory(true), IOHelper.LogFilePrefix);
            Log.Level = App.CommandLineArgs.LogLevel;
            Log.Log(LogType.Info, 101, LogLevel.Standard, "== Initializing XPlan rel. " + ReleaseVersion.GetAssemblyVersion().ToString());

            Log.Log(LogType.Info, 103, LogLevel.Debug, "Begin of Main.Init.");

            // Set by any of: a license load failure, a write-expired license, a group mismatch, or
            // a due expiry reminder.
            bool reminded = false;

            License = new LicenseManager(LicenseProduct.XPlan1);
            try {
                License.LoadLicence();
            } catch (Exception ex) {
                Log.Log(LogType.Error, 3002, LogLevel.Debug, $"Error loading license ({ex.Message}).");
                Main.Prompt.ShowError(ex);
                reminded = true;
            }
            if (!reminded) {
                if (License.IsWriteExpired()) {
                    reminded = true;
                }
            }

            if (!reminded) {
                // Group values are combined as bit flags; a zero AND means the license shares no
                // bit with the groups this app allows.
                if ((License.GetGroup() & App.allowedGroups) == 0) {
                    reminded = true;
                }
            }

            DateTime? lastLicenseReminder = LocalSettings.LastLicenseReminder;
            if (License.HasLicense()) {
                // A null remaining-day count becomes 1000, so it never triggers a reminder; with
                // 14 days left, the reminder appears at most once per calendar day, because only
                // the date part of the last reminder is compared with today.
                if ((License.GetRemainingDays() ?? 1000) < 15) {
                    if (!lastLicenseReminder.HasValue || (lastLicenseReminder.Value.Date < DateTime.Now.Date)) {
                        reminded = true;
                    }
                }
            } else {
                if (!lastLicenseReminder.HasValue || (lastLicenseReminder.Value.Date < DateTime.Now.Date)) {
                    reminded = true;
                }
            }

            if (reminded) {
                try {
                    // Stored before the dialog opens, so the once-a-day limit holds even if the
                    // window throws.
                    LocalSettings.LastLicenseReminder = DateTime.Now;

                    new AboutWindow().ShowDialog();
                } catch (Exception ex) {
                    Main.Prompt.ShowError(ex);
                }
                // Reloaded after the dialog so the read-expiry check below uses the current
                // license; this call sits outside the try, so a load failure here escapes Init.
                License.LoadLicence();
            }

            // Read expiry aborts startup by throwing rather than by returning false.
            if (License.IsReadExpired()) {
                throw new OperationCanceledException();
            }

            Log.Log(LogType.Info, 105, LogLevel.Debug, "License initialized.");

            dbManager = new DatabaseManager();
            dbManager.InitDatabase();
            Db = dbManager.Db;

            DateTime? maxDate = Db.GetMaxEditDate();
            if (maxDate.HasValue) {
                // A stored edit more than one day ahead of now means the clock is behind; e.g. an
                // edit dated two days ahead stops startup.
                if (maxDate > DateTime.Now.AddDays(1)) {
                    throw new Exception("System clock error.\n\rPlease, check proper date/time settings.");
                }
            }

            if (StoreSettings.InstanceId == 0) {
                // Zero marks an unset id, so a non-zero random value is generated once and then
                // kept.
                StoreSettings.InstanceId = XPlan.Cryptography.Random.GetNonZeroLong();
            }

            // Returning false stops startup without an error, here and for the upgrade and login
            // checks below.
            if (UpgradeManager.CheckUpgradeInstall()) {
                return false;
            }

            if (UpgradeManager.CheckUpgrade(true)) {
                return false;
            }

            if (StoreSettings.HasStartupPassword) {
                if (!(new LoginWindow().Show())) {
                    return false;
                }
            }

            NetInitSmart(false);

            try {
                Automation.RunAutomaticProcedures();
            } catch (Exception ex) {
                Main.Prompt.ShowError(ex);
            }

            Log.Log(LogType.Info, 105, LogLevel.Debug, "End of Main.Init.");
            return true;
        }

        /// <summary>
        /// With sync on, an existing manager is terminated and reinitialized only when reset is
        /// true; with sync off, any existing manager is terminated if initialized and dropped.
        /// </summary>
        public static void NetInitSmart(bool reset) {
            if (StoreSettings.MobileSync) {
                if (netManager == null) {
                    netManager = new NetManager();
                } else if (reset) {
                    netManager.Terminate();
                }
                netManager.Init();
            } else {
                if (netManager != null) {
                    if (netManager.IsInitialized()) {
                        netManager.Terminate();
                    }
                    netManager = null;
                }
            }
        }

        public static void Close() {
            if (netManager != null) {
                if (netManager.IsInitialized()) {
                    netManager.Terminate();
                }
                netManager = null;
            }
        }

        public static string GetDatabasePath() {
            return dbManager.GetDatabasePath(false);
        }

        public static string GetDatabaseFileName() {
            return dbManager.GetDatabaseFileName();
        }

        public static DatabaseReferenceSource GetDatabaseReferenceSource() {
            return dbManager.DatabaseReferenceSource;
        }

        public static int GetTotalWorkItems() {
            return Db.WorkItems.Count();
        }

        /// <summary>
        /// Unlike the other accessors, this checks for null, so it can be called before Init.
        /// </summary>
        public static bool IsDatabaseOpen() {
            if (dbManager == null) {
                return false;
            }
            return dbManager.IsOpen;
        }
    }
}
