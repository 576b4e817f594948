/*
 * Tag highlight states; All is 3, the sum of Normal and Highlighted.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace XPlan
{
    public enum TagHighlight
    {
        Normal = 1, Highlighted = 2, All = 3
    }

}
