/*
 * Shows at most one tip window per call to Show, checking Overview, then RightClick, then
 * Firewall. It records in LocalSettings when each tip was shown and whether the user deferred it
 * or accepted it. A counter passed by reference through the three checks stops later tips once one
 * has been displayed.
 */
using System;
using System.Windows;
using Framework;
using XPlan;

namespace XPlan
{
  internal class TipsManager
  {
    #region Members

    /// <summary>
    /// Hours that a tip deferred with RemindMeLater stays hidden after it was last shown.
    /// </summary>
    protected const Int32 hideTipHours = 48;

    #endregion

    #region Methods

    public static void Show(Window owner)
    {
      var count = 0;

      var overviewResult = TipsManager.PossibleShow(Tip.Overview, ref count);
      // If the user chooses to read the overview now, the help page opens and the remaining tips
      // are skipped.
      if (overviewResult.HasValue && overviewResult == TipWindowResult.ReadItNow)
      {
        Help.ShowHelp(HelpPage.Overview, owner);
        return;
      }

      TipsManager.PossibleShow(Tip.RightClick, ref count);
      TipsManager.PossibleShow(Tip.Firewall, ref count);
    }
    protected static TipWindowResult? PossibleShow(Tip tip, ref Int32 count)
    {
      // ShouldShow is evaluated before the count test; count < 1 allows only the first eligible
      // tip in the sequence.
      if (TipsManager.ShouldShow(tip) && count < 1)
      {
        var result = new TipWindow() { Tip = tip }.Show();
        count++;
        // ShouldShow measures the 48-hour wait from this timestamp.
        LocalSettings.SetTipLast(tip, DateTime.Now);

        if (result == TipWindowResult.RemindMeLater)
        {
          LocalSettings.SetTipStatus(tip, TipStatus.Later);
        }
        else
        {
          // Any result other than RemindMeLater, including ReadItNow, marks the tip as Got, and
          // ShouldShow then never shows it again.
          LocalSettings.SetTipStatus(tip, TipStatus.Got);
        }

        return result;
      }

      return null;
    }
    /// <summary>
    /// A tip shows when it has no status, or when it was deferred and either no time is recorded or
    /// more than 48 hours have passed; a tip deferred at 10:00 on day 1 returns after 10:00 on day
    /// 3. Any other status gives false.
    /// </summary>
    protected static Boolean ShouldShow(Tip tip)
    {
      var status = LocalSettings.GetTipStatus(tip);
      if (status == TipStatus.None)
      {
        return true;
      }
      else if (status == TipStatus.Later)
      {
        var last = LocalSettings.GetTipLast(tip);
        if (!last.HasValue)
        {
          return true;
        }
        else
        {
          if (last.Value.AddHours(TipsManager.hideTipHours) < DateTime.Now)
          {
            return true;
          }
        }
      }

      return false;
    }

    #endregion
  }
}
