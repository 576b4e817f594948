using System.Windows;
using System.Windows.Controls;

namespace XPlan
{
    /// <summary>
    /// Values rise with weight, from None 0 to Mandatory 4, so they can be compared in order.
    /// </summary>
    public enum UpgradePriority
    {
        None = 0,
        Negligible = 1,
        Optional = 2,
        Recommended = 3,
        Mandatory = 4
    }

    public enum UpgradeStatus
    {
        Check = 0,
        CheckLater = 1,
        Install = 2
    }
}
