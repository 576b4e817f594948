/*
 * Exposes the program's per-machine preferences as static typed properties and helper methods.
 * Each one is a thin wrapper that turns a C# value into a call on one shared LocalSettingsAdapter.
 * Most keys are grouped by a folder name argument (Network, Windows, System, Usage, Tips); a few
 * pass none, so the same key name can exist in more than one group. Nullable properties remove
 * their key when set to null, and enum properties store the member name as text, mapping missing
 * or unknown text back to a fixed default. DefaultViewId is the only value held in a memory cache,
 * and its setter clears that cache.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Text;

namespace XPlan
{
    /// <summary>
    /// Every member is static, so all callers share the one adapter and the one cache field
    /// declared here.
    /// </summary>
    internal class LocalSettings
    {
        #region Fields and Default Values

        /// <summary>
        /// Each property passes the same folder name to its getter, its setter and its Remove call,
        /// which keeps all three addressing one entry.
        /// </summary>
        private static string NetworkFolderName = "Network";
        private static string WindowsFolderName = "Windows";

        /// <summary>
        /// Created by the static field initializer before the class is first used; every read and
        /// write in this class goes through this instance.
        /// </summary>
        private static LocalSettingsAdapter settings = new LocalSettingsAdapter();

        /// <summary>
        /// Returned by the MobileSyncChannel getter when the adapter gives no stored channel.
        /// </summary>
        public const int DefaultMobileSyncChannel = 1;
        /// <summary>
        /// The AutomaticBackup getter reaches the same value on its own, because GetValueOrDefault
        /// turns a null bool? into false.
        /// </summary>
        public const bool DefaultAutomaticBackup = false;

        #endregion

        #region Settings Values

        /// <summary>
        /// Stored without a folder name. Assigning null deletes the key instead of storing a null
        /// value.
        /// </summary>
        public static string DatabasePath
        {
            get
            {
                return settings.GetString("DatabasePath");
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("DatabasePath");
                    return;
                }                
                settings.SetString("DatabasePath", value);
            }
        }

        /// <summary>
        /// A missing or unreadable value reads as false. The setter always writes, so this property
        /// offers no way to clear the key.
        /// </summary>
        public static bool AutomaticBackup
        {
            get
            {
                return settings.GetBoolean("AutomaticBackup").GetValueOrDefault();
            }
            set
            {
                settings.SetBoolean("AutomaticBackup", value);
            }
        }

        /// <summary>
        /// Group for the upgrade, license, demo, database-move and status values below; every one
        /// of them passes it.
        /// </summary>
        private static string SystemFolderName = "System";

        /// <summary>
        /// Assigning null removes the key. The cast of a non-null value is reached only after the
        /// null check above.
        /// </summary>
        public static DateTime? LastUpgradeCheck
        {
            get
            {
                return settings.GetDateTime("LastUpgradeCheck", SystemFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("LastUpgradeCheck", SystemFolderName);
                    return;
                }
                settings.SetDateTime("LastUpgradeCheck", (DateTime)value, SystemFolderName);
            }
        }

        /// <summary>
        /// Follows the same null-removes pattern as LastUpgradeCheck, under its own key in the
        /// System folder.
        /// </summary>
        public static DateTime? LastLicenseReminder
        {
            get
            {
                return settings.GetDateTime("LastLicenseReminder", SystemFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("LastLicenseReminder", SystemFolderName);
                    return;
                }
                settings.SetDateTime("LastLicenseReminder", (DateTime)value, SystemFolderName);
            }
        }
        

        /// <summary>
        /// Unlike the other date properties, the setter keeps only the calendar date:
        /// value.Value.Date drops the time, so an afternoon timestamp is written as midnight of
        /// that day. It writes with SetDate while the getter reads with GetDateTime.
        /// </summary>
        public static DateTime? DemoStart
        {
            get
            {
                return settings.GetDateTime("DemoStart", SystemFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("DemoStart", SystemFolderName);
                    return;
                }
                settings.SetDate("DemoStart", value.Value.Date, SystemFolderName);
            }
        }
        
        /// <summary>
        /// UpgradePath, License, UpgradeSkip, UpgradeVersion, MoveDatabaseTo and MoveDatabaseFrom
        /// all follow one rule: null removes the key, and any other string, including an empty one,
        /// is stored as given.
        /// </summary>
        public static string UpgradePath
        {
            get
            {
                return settings.GetString("UpgradePath", SystemFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("UpgradePath", SystemFolderName);
                    return;
                }
                settings.SetString("UpgradePath", value, SystemFolderName);
            }
        }

        public static string License
        {
            get
            {
                return settings.GetString("License", SystemFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("License", SystemFolderName);
                    return;
                }
                settings.SetString("License", value, SystemFolderName);
            }
        }

        public static string UpgradeSkip
        {
            get
            {
                return settings.GetString("UpgradeSkip", SystemFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("UpgradeSkip", SystemFolderName);
                    return;
                }
                settings.SetString("UpgradeSkip", value, SystemFolderName);
            }
        }

        public static string UpgradeVersion
        {
            get
            {
                return settings.GetString("UpgradeVersion", SystemFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("UpgradeVersion", SystemFolderName);
                    return;
                }
                settings.SetString("UpgradeVersion", value, SystemFolderName);
            }
        }

        /// <summary>
        /// MoveDatabaseTo, MoveDatabaseFrom and MoveDatabaseSetting are separate keys. Nothing here
        /// writes or clears them together, so each one is set and removed on its own.
        /// </summary>
        public static string MoveDatabaseTo
        {
            get
            {
                return settings.GetString("MoveDatabaseTo", SystemFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("MoveDatabaseTo", SystemFolderName);
                    return;
                }
                settings.SetString("MoveDatabaseTo", value, SystemFolderName);
            }
        }

        public static string MoveDatabaseFrom
        {
            get
            {
                return settings.GetString("MoveDatabaseFrom", SystemFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("MoveDatabaseFrom", SystemFolderName);
                    return;
                }
                settings.SetString("MoveDatabaseFrom", value, SystemFolderName);
            }
        }

        /// <summary>
        /// A three-state value: null stands for an absent key, and assigning null removes it.
        /// </summary>
        public static bool? MoveDatabaseSetting
        {
            get
            {
                return settings.GetBoolean("MoveDatabaseSetting", SystemFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("MoveDatabaseSetting", SystemFolderName);
                    return;
                }
                settings.SetBoolean("MoveDatabaseSetting", (bool)value, SystemFolderName);
            }
        }

        /// <summary>
        /// Round-trips through the member name: the setter writes value.ToString(), so CheckLater
        /// becomes "CheckLater", which the getter maps back. Matching is case-sensitive, so
        /// "checklater", any unlisted text or a missing key all read as Check. Assigning Check
        /// stores "Check" instead of removing the key.
        /// </summary>
        public static UpgradeStatus UpgradeStatus
        {
            get
            {
                string result = settings.GetString("UpgradeStatus", SystemFolderName);

                if (result == null) return UpgradeStatus.Check;
                if (result == "Install") return UpgradeStatus.Install;
                if (result == "CheckLater") return UpgradeStatus.CheckLater;
                return UpgradeStatus.Check;
            }
            set
            {
                settings.SetString("UpgradeStatus", value.ToString(), SystemFolderName);
            }
        }

        /// <summary>
        /// Uses the same text round-trip; missing or unrecognised text reads as Unknown.
        /// </summary>
        public static DbConnectionStatus DbConnectionStatus
        {
            get
            {
                string result = settings.GetString("DbConnectionStatus", SystemFolderName);

                if (result == null) return DbConnectionStatus.Unknown;
                if (result == "Working") return DbConnectionStatus.Working;
                if (result == "NotWorking") return DbConnectionStatus.NotWorking;
                return DbConnectionStatus.Unknown;
            }
            set
            {
                settings.SetString("DbConnectionStatus", value.ToString(), SystemFolderName);
            }
        }

        /// <summary>
        /// Four names are matched exactly, and everything else, including no stored value, becomes
        /// Unknown.
        /// </summary>
        public static LocalDbInstallations LocalDbInstallation
        {
            get
            {
                string result = settings.GetString("LocalDbInstallation", SystemFolderName);

                if (result == null) return LocalDbInstallations.Unknown;
                if (result == "Installed") return LocalDbInstallations.Installed;
                if (result == "UserSkip") return LocalDbInstallations.UserSkip;
                if (result == "Detected") return LocalDbInstallations.Detected;
                if (result == "NotDetected") return LocalDbInstallations.NotDetected;
                return LocalDbInstallations.Unknown;
            }
            set
            {
                settings.SetString("LocalDbInstallation", value.ToString(), SystemFolderName);
            }
        }

        #endregion

        #region Cached Settings

        /// <summary>
        /// Memory copy of DefaultViewId used by DefaultViewIdCache; null means it has not been
        /// loaded yet.
        /// </summary>
        private static int? defaultViewIdCache = null;

        /// <summary>
        /// Forces the next DefaultViewIdCache read to go back to the adapter.
        /// </summary>
        public static void ResetDefaultViewIdCache()
        {
            defaultViewIdCache = null;
        }

        /// <summary>
        /// Stored without a folder name. The setter clears the cache before it writes, so
        /// DefaultViewIdCache never returns a value older than the last assignment made through
        /// this property.
        /// </summary>
        public static int? DefaultViewId
        {
            get
            {
                return settings.GetInteger("DefaultViewId");
            }
            set
            {
                // Cleared first, so the cache is dropped whichever branch below runs.
                ResetDefaultViewIdCache();
                if (value == null)
                {
                    settings.Remove("DefaultViewId");
                }
                else
                {
                    settings.SetInteger("DefaultViewId", (int)value);
                }
            }
        }

        /// <summary>
        /// Lazy read: the first call copies DefaultViewId into the field. A stored null can't be
        /// told apart from "not loaded", so while no default view is set, every call reads the
        /// adapter again.
        /// </summary>
        public static int? DefaultViewIdCache
        {
            get
            {
                if (defaultViewIdCache == null)
                {
                    defaultViewIdCache = DefaultViewId;
                }
                return defaultViewIdCache;
            }
        }

        #endregion

        /// <summary>
        /// Group for the remembered export choices below.
        /// </summary>
        private static string UsageFolderName = "Usage";

        /// <summary>
        /// Csv is both a stored choice and the fallback for missing or unknown text; only the exact
        /// texts Xml and Html select another type.
        /// </summary>
        public static ExportType LastExportType
        {
            get
            {
                string result = settings.GetString("LastExportType", UsageFolderName);

                if (result == null) return ExportType.Csv;
                if (result == "Xml") return ExportType.Xml;
                if (result == "Html") return ExportType.Html;
                return ExportType.Csv;
            }
            set
            {
                settings.SetString("LastExportType", value.ToString(), UsageFolderName);
            }
        }

        /// <summary>
        /// None is the fallback; only the exact texts Css and Xslt select a style sheet type.
        /// </summary>
        public static XmlStyleSheetType LastXmlStyleSheetType
        {
            get
            {
                string result = settings.GetString("LastXmlStyleSheetType", UsageFolderName);

                if (result == null) return XmlStyleSheetType.None;
                if (result == "Css") return XmlStyleSheetType.Css;
                if (result == "Xslt") return XmlStyleSheetType.Xslt;
                return XmlStyleSheetType.None;
            }
            set
            {                
                settings.SetString("LastXmlStyleSheetType", value.ToString(), UsageFolderName);
            }
        }

        /// <summary>
        /// Only CurrentFilter is matched; any other text, or none, reads as All.
        /// </summary>
        public static ExportScope LastExportScope
        {
            get
            {
                string result = settings.GetString("LastExportScope", UsageFolderName);

                if (result == null) return ExportScope.All;
                if (result == "CurrentFilter") return ExportScope.CurrentFilter;
                return ExportScope.All;
            }
            set
            {
                settings.SetString("LastExportScope", value.ToString(), UsageFolderName);
            }
        }

        public static bool? LastOpenFolderAfterExport
        {
            get
            {
                return settings.GetBoolean("LastOpenFolderAfterExport", UsageFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("LastOpenFolderAfterExport", UsageFolderName);
                    return;
                }
                settings.SetBoolean("LastOpenFolderAfterExport", (bool)value, UsageFolderName);
            }
        }

        /// <summary>
        /// The key is the window name plus "_WindowState" in the Windows folder, so a window named
        /// Main uses Main_WindowState. SetWindowState builds the same key.
        /// </summary>
        public static string GetWindowState(string windowName)
        {
            return settings.GetString(windowName + "_WindowState", WindowsFolderName);
        }
        
        /// <summary>
        /// Reads as DefaultMobileSyncChannel (1) when GetInteger returns null. The setter always
        /// stores, so this property cannot clear the key.
        /// </summary>
        public static int MobileSyncChannel
        {
            get
            {
                int? result = settings.GetInteger("MobileSyncChannel", NetworkFolderName);

                if (result == null) return DefaultMobileSyncChannel;
                return (int)result;
            }
            set
            {
                settings.SetInteger("MobileSyncChannel", value, NetworkFolderName);
            }
        }

        public static int? ViewPanelWidth
        {
            get
            {
                return settings.GetInteger("ViewPanelWidth", WindowsFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("ViewPanelWidth", WindowsFolderName);
                    return;
                }
                settings.SetInteger("ViewPanelWidth", (int)value, WindowsFolderName);
            }
        }

        public static bool? ViewPanelCollapsed
        {
            get
            {
                return settings.GetBoolean("ViewPanelCollapsed", WindowsFolderName);
            }
            set
            {
                if (value == null)
                {
                    settings.Remove("ViewPanelCollapsed", WindowsFolderName);
                    return;
                }
                settings.SetBoolean("ViewPanelCollapsed", (bool)value, WindowsFolderName);
            }
        }

        /// <summary>
        /// Null removes the entry rather than storing an empty state.
        /// </summary>
        public static void SetWindowState(string windowName, string value)
        {
            if (value == null)
            {
                settings.Remove(windowName + "_WindowState", WindowsFolderName);
                return;
            }
            settings.SetString(windowName + "_WindowState", value, WindowsFolderName);
        }

        /// <summary>
        /// The key joins window name and value name with an underscore, so ("Main", "Left") gives
        /// Main_Left in the Windows folder. A valueName of WindowState addresses the same key as
        /// GetWindowState and SetWindowState.
        /// </summary>
        public static int? GetWindowInt(string windowName, string valueName)
        {
            return settings.GetInteger(windowName + "_" + valueName, WindowsFolderName);
        }

        /// <summary>
        /// Pairs with GetWindowInt through the same key; null deletes the key.
        /// </summary>
        public static void SetWindowInt(string windowName, string valueName, int? value)
        {
            if (value == null)
            {
                settings.Remove(windowName + "_" + valueName, WindowsFolderName);
                return;
            }
            settings.SetInteger(windowName + "_" + valueName, (int)value, WindowsFolderName);
        }

        /// <summary>
        /// Tip entries use a literal "Tips" folder. Each tip has two independent keys: its member
        /// name plus _Last here, and plus _Status in the status methods.
        /// </summary>
        public static DateTime? GetTipLast(Tip tip)
        {
            return settings.GetDateTime(tip.ToString() + "_Last", "Tips");
        }

        /// <summary>
        /// Null clears the last-shown time for this one tip only.
        /// </summary>
        public static void SetTipLast(Tip tip, DateTime? value)
        {
            if (value == null)
            {
                settings.Remove(tip.ToString() + "_Last", "Tips");
                return;
            }
            settings.SetDateTime(tip.ToString() + "_Last", (DateTime)value, "Tips");
        }


        /// <summary>
        /// A missing key reads as None, which matches SetTipStatus removing the key for None;
        /// unknown text also reads as None.
        /// </summary>
        public static TipStatus GetTipStatus(Tip tip)
        {
            string result = settings.GetString(tip.ToString() + "_Status", "Tips");

            if (result == null) return TipStatus.None;
            if (result == "Got") return TipStatus.Got;
            if (result == "Later") return TipStatus.Later;
            return TipStatus.None;
        }

        public static void SetTipStatus(Tip tip, TipStatus value)
        {
            if (value == TipStatus.None) // Remove empty values to save space
            {
                settings.Remove(tip.ToString() + "_Status", "Tips");
                return;
            }
            settings.SetString(tip.ToString() + "_Status", value.ToString(), "Tips");
        }
    }
}
