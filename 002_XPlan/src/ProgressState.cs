/*
 * States of a long-running operation: idle, running, error or completed.
 */
using System.Windows;
using System.Windows.Controls;

namespace XPlan
{
    public enum ProgressState
    {
        Idle,
        Running,
        Error,
        Completed
    }
}
