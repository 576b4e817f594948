/*
 * Declares a prompt's tone, the action a button stands for, and which of up to four buttons closed
 * the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace XPlan
{
    public enum PromptTone 
    { 
        None = 0, 
        Info = 1, 
        Warning = 2, 
        Error = 3, 
        Question = 4,
        Finished = 5
    }
    public enum PromptAction 
    { 
        Ok = 0, 
        Yes = 1, 
        No = 2, 
        Cancel = 3, 
    }
    public enum PromptWindowResult 
    { 
        None = 0, 
        /// <summary>
        /// Buttons are numbered from 1.
        /// </summary>
        Button1 = 1, 
        Button2 = 2, 
        Button3 = 3, 
        Button4 = 4 
    }
}
