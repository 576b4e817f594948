/*
 * Upgrade handling choices: check now, check later, or install.
 */
using System.Windows;
using System.Windows.Controls;

namespace XPlan
{
    public enum UpgradeStatus
    {
        Check = 0,
        CheckLater = 1,
        Install = 2
    }
}
