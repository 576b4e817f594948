/*
 * Finds a newer release, asks the user, downloads the installer and hands it to a launcher.
 * Progress is kept in LocalSettings (UpgradeStatus, LastUpgradeCheck, UpgradeSkip, UpgradeVersion,
 * UpgradePath) so that a later run can continue from it. CheckUpgrade goes through the licence
 * check, throttling for background calls, metadata download, skip handling, the prompt and the
 * download, and a completed download ends in CheckUpgradeInstall. Background calls show no
 * messages and swallow errors, while interactive calls show messages and rethrow them. The status
 * becomes Install after a download and returns to Check once the installer is launched or skipped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Common;
using Common.Net;
using Framework;
using XPlan;

namespace XPlan
{
  public class UpgradeManager
  {
    #region Members

    /// <summary>
    /// Used unless the command line supplies its own history URL.
    /// </summary>
    public const String HistoryUrl                = "https://www.vendor.example/download/history.xml";
    /// <summary>
    /// The file name from UpgradeHelper.GetDownloadName is appended to this base.
    /// </summary>
    public const String DownloadBaseUrl           = "https://www.vendor.example/download/";

    #endregion

    #region Methods

    /// <summary>
    /// Returns true only when an upgrade was downloaded and the user chose to start its
    /// installation; every other path, including a swallowed background error, returns false.
    /// </summary>
    public static Boolean CheckUpgrade(Boolean background)
    {
      try
      {
        Main.Log.LogBegin(LogLevel.Debug, "Checking for upgrade...");

        // Check license eligibility

        var upgradeFilter = Main.License.GetUpgradeFilter();
        // Refuses unless the licence's upgrade filter allows minor upgrades before expiry and the
        // licence has not expired.
        if (!upgradeFilter.MinorsBeforeExpiry || Main.License.IsExpired())
        {
          if (!background)
          {
            Main.Prompt.ShowMessage("License not eligible for upgrades.");
          }
          Main.Log.LogEnd(LogLevel.Debug, "No upgrade allowed according to the license.");
          return false;
        }

        // Check for first check

        if (background)
        {
          if (!LocalSettings.LastUpgradeCheck.HasValue)
          {
            Main.Log.LogEnd(LogLevel.Debug, "No upgrade check on first start.");
            // Storing a time 24 hours back means the next background call has already passed both
            // the 4- and the 16-hour waits, unless an install is pending.
            LocalSettings.LastUpgradeCheck = DateTime.Now.Subtract(new TimeSpan(24, 0, 0));
            return false;
          }
        }

        // Check time

        if (background)
        {
          if (!IsTimeForNextUpgradeCheck())
          {
            Main.Log.Log(LogType.Info, 105, LogLevel.Debug, "Not time for upgrade.");
            return false;
          }
        }

        // Check for upgrade

        Main.Log.LogStep(LogLevel.Debug, "Downloading upgrade metadata...");

        // The status and time are saved before the download, so a failed download still counts as
        // a check and delays the next background attempt by 4 hours.
        LocalSettings.UpgradeStatus = UpgradeStatus.Check;
        LocalSettings.LastUpgradeCheck = DateTime.Now;
        var s = Web.GetString(String.IsNullOrEmpty(App.CommandLineArgs.HistoryUrl) ? UpgradeManager.HistoryUrl : App.CommandLineArgs.HistoryUrl);
        var releasesShort = new ReleaseList();
        // A header-only parse is enough to pick the candidate; the full data is parsed only if the
        // user is going to be prompted.
        releasesShort.Load(s, ReleaseDataFilter.Header, true);
        var release = UpgradeHelper.GetUpgrade(releasesShort, ReleaseVersion.GetAssemblyVersion(), upgradeFilter);
        if (release == null)
        {
          if (!background)
          {
            Main.Prompt.ShowMessage("No available upgrades.");
          }
          Main.Log.LogEnd(LogLevel.Debug, "No available upgrades.");
          return false;
        }

        // Check for skip
        if (!background && release.Version.CompareTo(LocalSettings.UpgradeSkip) <= 0)
        {
          if (Main.Prompt.AskConfirmation("Include previously skipped upgrades?"))
          {
            LocalSettings.UpgradeSkip = null;
          }
        }

        // Background calls, and users who keep the skip, stop here; with skip "2.3", a 2.3
        // candidate ends the check.
        if (release.Version.CompareTo(LocalSettings.UpgradeSkip) <= 0)
        {
          if (!background)
          {
            Main.Prompt.ShowMessage("No available upgrades.");
          }
          Main.Log.LogEnd(LogLevel.Debug, "No available upgrades.");
          return false;
        }

        // Load full infos
        Main.Log.LogStep(LogLevel.Debug, "Loading full upgrade metadata...");
        var releases = new ReleaseList();
        releases.Load(s, ReleaseDataFilter.All, true);
        // The selection is repeated on the full data so that the release carries its change list
        // for the details text.
        release = UpgradeHelper.GetUpgrade(releases, ReleaseVersion.GetAssemblyVersion(), upgradeFilter);

        Main.Log.LogStep(LogLevel.Debug, "Warning user for available upgrade...");
        var promptForm = new PromptWindow();

        promptForm.Title = "XPlan upgrade";
        promptForm.Message = "A new XPlan release (" + release.Version.ToString() + ") is available.";
        promptForm.Message += "\n\rYou can download it now, and it will be installed at XPlan restart.";
        if (!String.IsNullOrEmpty(GetChangesDescription(release)))
        {
          promptForm.Details = "Cumulative changes from the current version (" + ReleaseVersion.GetAssemblyVersion().ToString() + "):\n\r" + GetChangesDescription(release);
        }
        promptForm.Tone = PromptTone.Info;
        promptForm.Button1Text = "Skip this version";
        promptForm.Button2Text = "Remind me later";
        promptForm.Button3Text = "Download now";
        // The cancel action counts as Remind me later (button 2), while Download now is
        // preselected.
        promptForm.CancelButton = 2;
        promptForm.DefaultButton = 3;
        var result = promptForm.Show();
        if (result == PromptWindowResult.Button1)
        {
          // Later checks then ignore this release and anything not newer than it.
          LocalSettings.UpgradeSkip = release.Version.ToString();
          Main.Log.Log(LogType.Info, 107, LogLevel.Debug, "Upgrade download skipped by the user.");
          return false;
        }
        else if (result == PromptWindowResult.Button2)
        {
          LocalSettings.UpgradeStatus = UpgradeStatus.CheckLater;
          Main.Log.Log(LogType.Info, 107, LogLevel.Debug, "Upgrade download postponed by the user.");
          return false;
        }
        // Choosing Download now clears any earlier skip.
        LocalSettings.UpgradeSkip = null;

        // Download upgrade

        Main.Log.LogStep(LogLevel.Debug, "Downloading upgrade...");

        // The previously downloaded installer is deleted and forgotten before the new download, so
        // only one pending file is tracked.
        LocalSettings.UpgradeVersion = null;
        if (!String.IsNullOrEmpty(LocalSettings.UpgradePath))
        {
          File.Delete(LocalSettings.UpgradePath);
          LocalSettings.UpgradePath = null;
        }
        var downloadForm = new DownloadWindow();
        downloadForm.sourceUrl = UpgradeManager.DownloadBaseUrl + UpgradeHelper.GetDownloadName(release.Version);
        downloadForm.destinationDirectory = IOHelper.GetDataDirectory(true);
        if (downloadForm.Show() == DownloadWindowResult.Downloaded)
        {
          LocalSettings.UpgradeStatus = UpgradeStatus.Install;
          LocalSettings.UpgradeVersion = release.Version.ToString();
          // Rebuilt from the same directory and name given to the download window, so
          // CheckUpgradeInstall launches the file just saved.
          LocalSettings.UpgradePath = Path.Combine(IOHelper.GetDataDirectory(true), UpgradeHelper.GetDownloadName(release.Version));
          Main.Log.Log(LogType.Info, 105, LogLevel.Standard, "Upgrade downloaded.");
        }
        else
        {
          // A download that does not finish is treated like Remind me later, giving a 16-hour
          // wait.
          LocalSettings.UpgradeStatus = UpgradeStatus.CheckLater;
          Main.Log.Log(LogType.Info, 107, LogLevel.Debug, "Upgrade download postponed by the user.");
          return false;
        }

        return CheckUpgradeInstall();
      }
      catch (FormatException ex)
      {
        // Only interactive calls report errors. When an upgrade is pending installation the
        // original exception is rethrown; otherwise it is replaced by a generic message.
        // Background calls fall through to return false.
        if (!background)
        {
          if (LocalSettings.UpgradeStatus == UpgradeStatus.Install)
          {
            throw ex;
          }
          else
          {
            throw new FormatException("Error while checking for upgrades.\n\r\n\rCheck for upgrades manually on www.vendor.example or contact info@vendor.example.");
          }
        }
      }
      catch (Exception ex)
      {
        if (!background)
        {
          if (LocalSettings.UpgradeStatus == UpgradeStatus.Install)
          {
            throw ex;
          }
          else
          {
            throw new Exception("Error while checking for upgrades.\n\r\n\rCheck your Internet connection, then retry or check for upgrades manually on www.vendor.example.");
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Waits 4 hours after a normal check and 16 after a postponed one; a pending install blocks
    /// background checks, and any other status or a missing time allows a check. A check postponed
    /// at 09:00 becomes due after 01:00 the next day.
    /// </summary>
    protected static Boolean IsTimeForNextUpgradeCheck()
    {
      if (LocalSettings.UpgradeStatus == UpgradeStatus.Check)
      {
        if (LocalSettings.LastUpgradeCheck.HasValue &&
          LocalSettings.LastUpgradeCheck.Value.AddHours(4) > DateTime.Now)
        {
          return false;
        }
      }
      else if (LocalSettings.UpgradeStatus == UpgradeStatus.CheckLater)
      {
        if (LocalSettings.LastUpgradeCheck.HasValue &&
          LocalSettings.LastUpgradeCheck.Value.AddHours(16) > DateTime.Now)
        {
          return false;
        }
      }
      else if (LocalSettings.UpgradeStatus == UpgradeStatus.Install)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Does nothing unless a download is pending. Button 1 deletes the installer and marks its
    /// version skipped, button 2 leaves all state for the next call, and button 3 (preselected)
    /// starts the launcher.
    /// </summary>
    public static Boolean CheckUpgradeInstall()
    {
      if (LocalSettings.UpgradeStatus != UpgradeStatus.Install)
      {
        return false;
      }

      Main.Log.LogBegin(LogLevel.Debug, "Installing the upgrade...");

      var result = new PromptWindow()
      {
        Message = "The downloaded upgrade of XPlan (" + LocalSettings.UpgradeVersion + ") will be installed.",
        Tone = PromptTone.Info,
        Button1Text = "Skip this upgrade",
        Button2Text = "Later",
        Button3Text = "Install now",
        DefaultButton = 3
      }.Show();

      if (result == PromptWindowResult.Button1)
      {
        LocalSettings.UpgradeStatus = UpgradeStatus.Check;
        File.Delete(LocalSettings.UpgradePath);
        LocalSettings.UpgradePath = null;
        LocalSettings.UpgradeSkip = LocalSettings.UpgradeVersion;
        Main.Log.Log(LogType.Info, 107, LogLevel.Standard, "Upgrade installation skipped by the user.");
        return false;
      }
      else if (result == PromptWindowResult.Button2)
      {
        Main.Log.Log(LogType.Info, 107, LogLevel.Standard, "Upgrade installation postoponed by the user.");
        return false;
      }

      // The launcher in the application directory gets the installer path and the process name to
      // await; this method does not wait for it to finish.
      Process.Start(new ProcessStartInfo()
      {
        WindowStyle = ProcessWindowStyle.Normal,
        FileName = Path.Combine(IOHelper.GetAppDirectory(), "launch.exe"),
        Arguments = "/path:\"" + LocalSettings.UpgradePath + "\" /await:XPlan"
      });

      // Once the launcher has started, the state is reset, so the installer file is no longer
      // tracked or deleted here.
      LocalSettings.UpgradeStatus = UpgradeStatus.Check;
      LocalSettings.UpgradePath = null;
      LocalSettings.UpgradeSkip = null;

      Main.Log.LogEnd(LogLevel.Essential, "Upgrade installed.");

      return true;

    }

    /// <summary>
    /// Joins the user-visible changes as New, then Mod, then Fix, with a line break only between
    /// non-empty groups; one New and one Fix give "• [New] a\r\n• [Fix] b", and no matching changes
    /// give an empty string.
    /// </summary>
    protected static String GetChangesDescription(Release release)
    {
      var result = GetChangesDescription(release, ReleaseChangeType.New);
      var newText = GetChangesDescription(release, ReleaseChangeType.Mod);
      if (!String.IsNullOrEmpty(result) && !String.IsNullOrEmpty(newText))
      {
        result += "\r\n" + newText;
      }
      else if (!String.IsNullOrEmpty(newText))
      {
        result = newText;
      }
      newText = GetChangesDescription(release, ReleaseChangeType.Fix);
      if (!String.IsNullOrEmpty(result) && !String.IsNullOrEmpty(newText))
      {
        result += "\r\n" + newText;
      }
      else if (!String.IsNullOrEmpty(newText))
      {
        result = newText;
      }
      return result;
    }
    /// <summary>
    /// Takes only changes flagged ToUser whose type equals filter, one line each with a bullet and
    /// the type name in brackets.
    /// </summary>
    protected static String GetChangesDescription(Release release, ReleaseChangeType filter)
    {
      var result = "";
      var firstAdd = true;
      foreach (var change in release.Changes)
      {
        if (change.ToUser && change.Type == filter)
        {
          if (!firstAdd)
          {
            result += "\r\n";
          }
          result += "• [" + filter.ToString() + "] " + change.Description;
          firstAdd = false;
        }
      }
      return result;
    }

    #endregion
  }

}
