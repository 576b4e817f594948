/*
 * Shows modal WPF message boxes for errors, warnings, plain messages and confirmations. Before
 * each box it raises the static Notifying event, and after the box closes it raises Notified, so
 * subscribers can react around the dialog. Both events are raised with a null sender.
 */
using System;
using System.Windows;

namespace Framework
{
    internal class Notifications
    {
        public delegate void NotificationEventHandler(object sender, EventArgs e);

        public static event EventHandler Notifying;
        public static event EventHandler Notified;

        protected static void OnNotifying()
        {
            if (Notifying != null)
                Notifying(null, new EventArgs());
        }

        protected static void OnNotified()
        {
            if (Notified != null)
                Notified(null, new EventArgs());
        }

        /// <summary>
        /// Joins the messages of the whole inner-exception chain, separated by blank lines. An
        /// exception wrapping one inner exception shows both messages.
        /// </summary>
        public static void ShowError(Exception ex)
        {
            Exception x = ex.InnerException;
            string message = ex.Message;

            while (x != null)
            {
                message += "\r\n\r\n" + x.Message;
                x = x.InnerException;
            }

            Notifications.OnNotifying();
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            Notifications.OnNotified();
        }

        /// <summary>
        /// When a window is passed, the box is owned by that window; otherwise it has no owner.
        /// </summary>
        public static void ShowError(string message, Window window = null)
        {
            Notifications.OnNotifying();

            if (window != null)
                MessageBox.Show(window, message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            else
                MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

            Notifications.OnNotified();
        }

        public static void ShowWarning(string message)
        {
            Notifications.OnNotifying();
            MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            Notifications.OnNotified();
        }

        public static void ShowMessage(string message)
        {
            Notifications.OnNotifying();
            MessageBox.Show(message, "", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
            Notifications.OnNotified();
        }

        /// <summary>
        /// Yes is the default button. Only Yes returns true; No, Cancel or closing the box returns
        /// false.
        /// </summary>
        public static bool AskConfirmation(string message)
        {
            Notifications.OnNotifying();
            MessageBoxResult result = MessageBox.Show(message, "Confirmation", MessageBoxButton.YesNoCancel, MessageBoxImage.Information, MessageBoxResult.Yes);
            Notifications.OnNotified();

            if (result == MessageBoxResult.Yes)
                return true;

            return false;
        }

        /// <summary>
        /// Same as AskConfirmation, but with a warning icon and No as the default button, so
        /// pressing Enter declines.
        /// </summary>
        public static bool AskWarningConfirmation(string message)
        {
            Notifications.OnNotifying();
            MessageBoxResult result = MessageBox.Show(message, "Confirmation", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.No);
            Notifications.OnNotified();

            if (result == MessageBoxResult.Yes)
                return true;

            return false;
        }
    }
}
