using System.Windows;
using System.Windows.Controls;

namespace XPlan
{
    /// <summary>
    /// Choices returned by a tip window, numbered from zero by default.
    /// </summary>
    public enum TipWindowResult { RemindMeLater, GotIt, ReadItNow }
}
