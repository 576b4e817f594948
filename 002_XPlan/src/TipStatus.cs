/*
 * Internal status of a tip: None, Later or Got, counting from zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace XPlan
{
    internal enum TipStatus
    {
        None = 0,
        Later,
        Got
    }
}
