/*
 * Shows the application's options as a dialog: the constructor copies the current values from
 * StoreSettings, LocalSettings and Main into the controls, the user edits them, and saving writes
 * them back. Save, through the button or the Return key, runs Validate first; only if every check
 * passes does SaveAndClose assign all settings, call StoreSettings.SaveChanges, then
 * Main.NetInitSmart(true), and close with DialogResult true. The password controls have no fixed
 * layout: RefreshPasswordVisibility recomputes them from the two password checkboxes and whether a
 * startup password is already stored, and each checkbox toggle calls it again. Moving the database
 * copies nothing here; it only records source, destination and origin in LocalSettings for the
 * next start of the application.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : Window
    {
        /// <summary>
        /// States whose TypeId equals this constant are offered only in the closed-recurrence list;
        /// every other state is offered only in the pending and active occurrence lists.
        /// </summary>
        private const int RecurringStateTypeId = 3;

        /// <summary>
        /// Created in the constructor with this window; nothing else in this file reads it.
        /// </summary>
        protected WindowHelper helper;
        
        public OptionsWindow()
        {
            // Must run before anything else so the named controls used below exist.
            this.InitializeComponent();
            helper = new WindowHelper(this);
            
            // optionsFilePathBox
            string optionsPath = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            this.OptionsFilePathBox.Text = optionsPath;

            // databaseFilePathBox
            this.DatabaseFilePathBox.Text = Main.GetDatabasePath();

            // fromCommandLineLabel & moveDatabaseButton
            if (Main.GetDatabaseReferenceSource() == DatabaseReferenceSource.CommandLine)
            {
                // A database path given on the command line cannot be moved from here, so the move
                // button is hidden and the label explains why.
                this.fromCommandLineLabel.Visibility = Visibility.Visible;
                this.moveDatabaseButton.Visibility = Visibility.Hidden;
            }
            else
            {
                this.fromCommandLineLabel.Visibility = Visibility.Hidden;
                this.moveDatabaseButton.Visibility = Visibility.Visible;
            }

            // defaultStateBox
            this.defaultStateBox.Items.Add(new ListItem(null, "- no default state -"));
            // The placeholder holds a null value and index 0; the loop below moves the selection
            // only when a stored id matches a state.
            this.defaultStateBox.SelectedIndex = 0;
            foreach (XWorkItemState state in Main.Db.WorkItemStates.OrderBy(o => o.Order))
            {
                this.defaultStateBox.Items.Add(new ListItem(state.Id, state.Name));
                if (state.Id == StoreSettings.DefaultStateId)
                {
                    // Example: if the states ordered by Order are A, B, C and DefaultStateId is
                    // C's id, C is added at index 3 (after the placeholder) and becomes selected;
                    // a stored id that matches no state leaves the placeholder selected.
                    this.defaultStateBox.SelectedIndex = this.defaultStateBox.Items.Count - 1;
                }
            }

            // pendingOccurrenceStateBox
            this.pendingOccurrenceStateBox.Items.Add(new ListItem(null, "- unchanged state -"));
            this.pendingOccurrenceStateBox.SelectedIndex = 0;
            // Non-recurring states only; the same filter is used for the active-occurrence list
            // below.
            foreach (XWorkItemState state in Main.Db.WorkItemStates.Where(w => w.TypeId != RecurringStateTypeId).OrderBy(o => o.Order))
            {
                this.pendingOccurrenceStateBox.Items.Add(new ListItem(state.Id, state.Name));
                if (state.Id == StoreSettings.StateIdOnPendingOccurrence)
                {
                    this.pendingOccurrenceStateBox.SelectedIndex = this.pendingOccurrenceStateBox.Items.Count - 1;
                }
            }

            // activeOccurrenceStateBox
            this.activeOccurrenceStateBox.Items.Add(new ListItem(null, "- unchanged state -"));
            this.activeOccurrenceStateBox.SelectedIndex = 0;
            foreach (XWorkItemState state in Main.Db.WorkItemStates.Where(w => w.TypeId != RecurringStateTypeId).OrderBy(o => o.Order))
            {
                this.activeOccurrenceStateBox.Items.Add(new ListItem(state.Id, state.Name));
                if (state.Id == StoreSettings.StateIdOnActiveOccurrence)
                {
                    this.activeOccurrenceStateBox.SelectedIndex = this.activeOccurrenceStateBox.Items.Count - 1;
                }
            }

            // closedRecurrenceStateBox
            this.closedRecurrenceStateBox.Items.Add(new ListItem(null, "- unchanged state -"));
            this.closedRecurrenceStateBox.SelectedIndex = 0;
            // The inverse filter: only states of the recurring type are offered here.
            foreach (XWorkItemState state in Main.Db.WorkItemStates.Where(w => w.TypeId == RecurringStateTypeId).OrderBy(o => o.Order))
            {
                this.closedRecurrenceStateBox.Items.Add(new ListItem(state.Id, state.Name));
                if (state.Id == StoreSettings.StateIdOnClosedRecurrence)
                {
                    this.closedRecurrenceStateBox.SelectedIndex = this.closedRecurrenceStateBox.Items.Count - 1;
                }
            }

            // occurrenceCountTrackingBox
            this.occurrenceCountTrackingBox.IsChecked = StoreSettings.OccurrenceCountTracking == OccurrenceCountTrackingMode.Always;

            // backupBox
            this.backupBox.IsChecked = LocalSettings.AutomaticBackup;

            // passwordBox, changePasswordBox, oldPasswordBox
            this.passwordBox.IsChecked = StoreSettings.HasStartupPassword;
            // Sets the initial layout of the password panels from the checkbox just set and the
            // stored password state.
            this.RefreshPasswordVisibility();

            // mobileSyncBox
            this.mobileSyncBox.IsChecked = StoreSettings.MobileSync;

            // mobileSyncChannelBox
            this.mobileSyncChannelBox.Items.Add(new ListItem(1, "Channel 1"));
            this.mobileSyncChannelBox.Items.Add(new ListItem(2, "Channel 2"));
            this.mobileSyncChannelBox.Items.Add(new ListItem(3, "Channel 3"));
            this.mobileSyncChannelBox.Items.Add(new ListItem(4, "Channel 4"));

            // A stored channel outside 1 to 4, such as 0, falls back to index 0 (Channel 1); a
            // stored 3 selects index 2.
            if (LocalSettings.MobileSyncChannel < 1 || LocalSettings.MobileSyncChannel > 4)
            {
                this.mobileSyncChannelBox.SelectedIndex = 0;
            }
            else
            {
                this.mobileSyncChannelBox.SelectedIndex = LocalSettings.MobileSyncChannel - 1;
            }

            // mobileSyncChannelPanel
            if (this.mobileSyncBox.IsChecked ?? true)
            {
                this.mobileSyncChannelPanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.mobileSyncChannelPanel.Visibility = Visibility.Hidden;
            }

            // criticalPriorityBox
            this.criticalPriorityBox.Text = Math.Round(StoreSettings.CriticalPriority ?? StoreSettings.DefaultCriticalPriority, 3).ToString();
            
            // warningPriorityBox
            this.warningPriorityBox.Text = Math.Round(StoreSettings.WarningPriority ?? StoreSettings.DefaultWarningPriority, 3).ToString();
            
            // externalCodeBox
            this.externalCodeBox.Items.Add(new ListItem(OptionalFieldMode.None, "None"));
            // The item order matters: the selection below uses fixed indexes 0, 1 and 2 for None,
            // Hidden and Available.
            this.externalCodeBox.Items.Add(new ListItem(OptionalFieldMode.Hidden, "Hidden"));
            this.externalCodeBox.Items.Add(new ListItem(OptionalFieldMode.Available, "Available"));

            // Available selects index 2, Hidden selects index 1, and any other value falls to None
            // at index 0.
            if (StoreSettings.ExternalCodeField == OptionalFieldMode.Available)
            {
                this.externalCodeBox.SelectedIndex = 2;
            }
            else if (StoreSettings.ExternalCodeField == OptionalFieldMode.Hidden)
            {
                this.externalCodeBox.SelectedIndex = 1;
            }
            else
            {
                this.externalCodeBox.SelectedIndex = 0;
            }
            
            // importanceBox
            this.importanceBox.Items.Add(new ListItem(PriorityFieldMode.None, "None"));
            // The same three entries and index mapping are used for the importance, need and
            // urgency boxes.
            this.importanceBox.Items.Add(new ListItem(PriorityFieldMode.Level, "Rating gauge"));
            this.importanceBox.Items.Add(new ListItem(PriorityFieldMode.Number, "Number"));
            // None selects 0, Number selects 2, and any other value selects Level at index 1.
            if (StoreSettings.ImportanceField == PriorityFieldMode.None)
            {
                this.importanceBox.SelectedIndex = 0;
            }
            else if (StoreSettings.ImportanceField == PriorityFieldMode.Number)
            {
                this.importanceBox.SelectedIndex = 2;
            }
            else
            {
                this.importanceBox.SelectedIndex = 1;
            }

            // needBox
            this.needBox.Items.Add(new ListItem(PriorityFieldMode.None, "None"));
            this.needBox.Items.Add(new ListItem(PriorityFieldMode.Level, "Rating gauge"));
            this.needBox.Items.Add(new ListItem(PriorityFieldMode.Number, "Number"));
            if (StoreSettings.NeedField == PriorityFieldMode.None)
            {
                this.needBox.SelectedIndex = 0;
            }
            else if (StoreSettings.NeedField == PriorityFieldMode.Number)
            {
                this.needBox.SelectedIndex = 2;
            }
            else
            {
                this.needBox.SelectedIndex = 1;
            }

            // urgencyBox
            this.urgencyBox.Items.Add(new ListItem(PriorityFieldMode.None, "None"));
            this.urgencyBox.Items.Add(new ListItem(PriorityFieldMode.Level, "Rating gauge"));
            this.urgencyBox.Items.Add(new ListItem(PriorityFieldMode.Number, "Number"));
            if (StoreSettings.UrgencyField == PriorityFieldMode.None)
            {
                this.urgencyBox.SelectedIndex = 0;
            }
            else if (StoreSettings.UrgencyField == PriorityFieldMode.Number)
            {
                this.urgencyBox.SelectedIndex = 2;
            }
            else
            {
                this.urgencyBox.SelectedIndex = 1;
            }
        }

        #region Events

        /// <summary>
        /// Returns the id of the chosen default state, or 0 when the null placeholder is chosen; on
        /// the next load, 0 matches no listed state unless one has Id 0, so the placeholder is
        /// selected again.
        /// </summary>
        private int GetStateId()
        {
            object value = ((ListItem)this.defaultStateBox.SelectedValue).Value;
            if (value == null)
            {
                return 0;
            }
            else
            {
                return (int)value;
            }
        }
        
        /// <summary>
        /// As GetStateId, for the pending-occurrence list: 0 stands for the "unchanged state"
        /// placeholder.
        /// </summary>
        private int GetPendingOccurrenceStateId()
        {
            object value = ((ListItem)this.pendingOccurrenceStateBox.SelectedValue).Value;
            if (value == null)
            {
                return 0;
            }
            else
            {
                return (int)value;
            }
        }
        
        /// <summary>
        /// As GetStateId, for the active-occurrence list: 0 stands for the "unchanged state"
        /// placeholder.
        /// </summary>
        private int GetActiveOccurrenceStateId()
        {
            object value = ((ListItem)this.activeOccurrenceStateBox.SelectedValue).Value;
            if (value == null)
            {
                return 0;
            }
            else
            {
                return (int)value;
            }
        }
        
        /// <summary>
        /// As GetStateId, for the closed-recurrence list, which holds only recurring-type states.
        /// </summary>
        private int GetClosedRecurrenceStateId()
        {
            object value = ((ListItem)this.closedRecurrenceStateBox.SelectedValue).Value;
            if (value == null)
            {
                return 0;
            }
            else
            {
                return (int)value;
            }
        }

        /// <summary>
        /// Returns 1 to 4 for the four channel entries; the 0 branch is reached only by an entry
        /// with a null value, and none of the four added in the constructor has one.
        /// </summary>
        private int GetMobileSyncChannel()
        {
            object value = ((ListItem)this.mobileSyncChannelBox.SelectedValue).Value;
            if (value == null)
            {
                return 0;
            }
            else
            {
                return (int)value;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows an error, focuses
        /// the offending control and returns false. Password rules: ticked with a stored password
        /// and "change" ticked needs the correct old password plus a confirmed new one of at least
        /// 4 characters; ticked with a stored password but "change" unticked checks nothing; ticked
        /// with no stored password needs a confirmed new one; unticked with a stored password needs
        /// the correct old password before protection is removed.
        /// </summary>
        protected bool Validate()
        {
            if (this.passwordBox.IsChecked ?? false)
            {
                if (StoreSettings.HasStartupPassword)
                {
                    if (this.changePasswordBox.IsChecked ?? false)
                    {
                        if (this.oldPasswordBox.Password != StoreSettings.StartupPassword)
                        {
                            Main.Prompt.ShowError("Incorrect original password.");
                            this.oldPasswordBox.Focus();
                            return false;
                        }
                        if (this.newPassword1Box.Password.Length < 4)
                        {
                            Main.Prompt.ShowError("Password must be at least 4 characters.");
                            this.newPassword1Box.Focus();
                            return false;
                        }
                        if (this.newPassword1Box.Password != this.newPassword2Box.Password)
                        {
                            Main.Prompt.ShowError("Incorrect password confirmation.");
                            this.newPassword2Box.Focus();
                            return false;
                        }
                    }
                }
                else
                {
                    if (this.newPassword1Box.Password.Length < 4)
                    {
                        Main.Prompt.ShowError("Password must be at least 4 characters.");
                        this.newPassword1Box.Focus();
                        return false;
                    }
                    if (this.newPassword1Box.Password != this.newPassword2Box.Password)
                    {
                        Main.Prompt.ShowError("Incorrect password confirmation.");
                        this.newPassword2Box.Focus();
                        return false;
                    }
                }
            }
            else
            {
                if (StoreSettings.HasStartupPassword)
                {
                    if (this.oldPasswordBox.Password != StoreSettings.StartupPassword)
                    {
                        Main.Prompt.ShowError("Incorrect original password.");
                        this.oldPasswordBox.Focus();
                        return false;
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(this.criticalPriorityBox.Text))
            {
                Main.Prompt.ShowError("Critical priority threshold is required.");
                this.criticalPriorityBox.Focus();
                return false;
            }
            float criticalPriority;
            // The text goes through Common.Common.ToCurrentDecimalSeparator before float.TryParse
            // parses it with the current culture; SaveAndClose repeats this exact conversion with
            // float.Parse.
            if (!float.TryParse(Common.Common.ToCurrentDecimalSeparator(this.criticalPriorityBox.Text), out criticalPriority))
            {
                Main.Prompt.ShowError("Invalid critical priority.");
                this.criticalPriorityBox.Focus();
                return false;
            }
            else if (criticalPriority < 1d || criticalPriority > 5d)
            {
                Main.Prompt.ShowError("Critical priority out of range (1-5).");
                this.criticalPriorityBox.Focus();
                return false;
            }
            
            if (string.IsNullOrWhiteSpace(this.warningPriorityBox.Text))
            {
                Main.Prompt.ShowError("Warning priority is required.");
                this.warningPriorityBox.Focus();
                return false;
            }
            float warningPriority;
            if (!float.TryParse(Common.Common.ToCurrentDecimalSeparator(this.warningPriorityBox.Text), out warningPriority))
            {
                Main.Prompt.ShowError("Invalid warning priority.");
                this.warningPriorityBox.Focus();
                return false;
            }
            else if (warningPriority < 1d || warningPriority > 5d)
            {
                Main.Prompt.ShowError("Warning priority out of range (1-5).");
                this.warningPriorityBox.Focus();
                return false;
            }
            else if (warningPriority > criticalPriority)
            {
                Main.Prompt.ShowError("Invalid warning priority.");
                this.warningPriorityBox.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The base handler runs first, so a key already handled by a focused control is ignored
        /// here. Escape cancels and Return saves from any field that left the key unhandled.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Handled)
            {
                return;
            }

            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
            }
            else if (e.Key == Key.Return)
            {
                // KeyEventArgs derives from RoutedEventArgs, so the key event is passed straight
                // to the click handler.
                this.saveButton_Click(this, e);
            }
        }
        
        /// <summary>
        /// Any exception from saving is shown to the user and the window stays open.
        /// </summary>
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SaveAndClose();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
        
        protected void SaveAndClose()
        {
            // Nothing is written when validation fails, so the stored settings stay as they were
            // before the dialog opened.
            if (!this.Validate())
            {
                return;
            }

            LocalSettings.AutomaticBackup = this.backupBox.IsChecked.Value;
            if (this.passwordBox.IsChecked ?? false)
            {
                // An empty new-password field leaves the stored password unchanged, which is the
                // case when an existing password is kept without ticking "change"; whenever
                // Validate checked the field, it required at least 4 characters.
                if (this.newPassword1Box.Password.Length > 0)
                {
                    StoreSettings.StartupPassword = this.newPassword1Box.Password;
                }
            }
            else
            {
                // Unticking the password box removes protection; Validate has already checked the
                // old password for this case.
                StoreSettings.StartupPassword = null;
            }
            LocalSettings.MobileSyncChannel = this.GetMobileSyncChannel();
            StoreSettings.MobileSync = this.mobileSyncBox.IsChecked.Value;
            if (!this.mobileSyncBox.IsChecked.Value)
            {
                // Turning sync off drops every paired client, which the unpairing warning shown by
                // MobileSyncBox_Unchecked announces.
                StoreSettings.RemoveAllClients();
            }
            // float.Parse cannot fail here because Validate parsed the same converted text a
            // moment earlier.
            StoreSettings.CriticalPriority = float.Parse(Common.Common.ToCurrentDecimalSeparator(this.criticalPriorityBox.Text));
            StoreSettings.WarningPriority = float.Parse(Common.Common.ToCurrentDecimalSeparator(this.warningPriorityBox.Text));
            StoreSettings.DefaultStateId = this.GetStateId();
            StoreSettings.StateIdOnPendingOccurrence = this.GetPendingOccurrenceStateId();
            StoreSettings.StateIdOnActiveOccurrence = this.GetActiveOccurrenceStateId();
            StoreSettings.StateIdOnClosedRecurrence = this.GetClosedRecurrenceStateId();
            // Two-way mapping: ticked is Always, unticked is OnTotalOccurrences, matching how the
            // constructor set the checkbox.
            StoreSettings.OccurrenceCountTracking = this.occurrenceCountTrackingBox.IsChecked.Value ? OccurrenceCountTrackingMode.Always : OccurrenceCountTrackingMode.OnTotalOccurrences;
            // Each entry in these boxes carries one of its enum's values, so the unboxing casts
            // match what the constructor added.
            StoreSettings.ExternalCodeField = (OptionalFieldMode)((ListItem)this.externalCodeBox.SelectedValue).Value;
            StoreSettings.NeedField = (PriorityFieldMode)((ListItem)this.needBox.SelectedValue).Value;
            StoreSettings.ImportanceField = (PriorityFieldMode)((ListItem)this.importanceBox.SelectedValue).Value;
            StoreSettings.UrgencyField = (PriorityFieldMode)((ListItem)this.urgencyBox.SelectedValue).Value;
            // All settings are assigned above before this single save, and the network
            // re-initialisation runs only after it returns.
            StoreSettings.SaveChanges();
            Main.NetInitSmart(true);
            // True tells the code that opened the dialog that the options were saved.
            this.DialogResult = true;
            this.Close();
        }
        
        /// <summary>
        /// Closes with DialogResult false and writes no settings.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
        
        /// <summary>
        /// Each help button opens its page with this window as owner; errors are shown in the same
        /// way as the other handlers.
        /// </summary>
        private void backupHelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Help.ShowHelp(HelpPage.Backup, this);
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
        
        private void mobileSyncHelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Help.ShowHelp(HelpPage.AndroidViewer, this);
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Only prepares the move: it picks a destination, clears what is already there after
        /// confirmation, and stores from, to and the path's origin in LocalSettings so the move
        /// happens at the next start. Declining either confirmation returns before those settings
        /// are written.
        /// </summary>
        private void moveDatabaseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // open save dialog
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.DefaultExt = ".db";
                dialog.FileName = Main.GetDatabaseFileName();
                dialog.Title = "Select destination";
                dialog.CheckFileExists = false;
                dialog.CheckPathExists = true;
                // Overwrite is confirmed by the app's own prompt below, so the dialog's prompt is
                // turned off.
                dialog.OverwritePrompt = false;
                dialog.AddExtension = true;
                dialog.DefaultExt = ".db";
                dialog.Filter = "XPlan database|*.db";
                bool? result = dialog.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    // check that destination is different from actual path
                    if (string.Compare(dialog.FileName, Main.GetDatabasePath(), true) == 0)
                    {
                        Main.Prompt.ShowWarning("A database path/name different than the original one is needed.");
                        return;
                    }

                    // check if file exists
                    if (File.Exists(dialog.FileName))
                    {
                        if (!Main.Prompt.AskWarningConfirmation("The file already exists.\r\n\r\nDo you want to overwrite it?", PromptAction.Cancel))
                        {
                            Main.Prompt.ShowWarning("The database has not been moved.");
                            return;
                        }

                        // The existing destination file is deleted right away, before the restart
                        // that performs the move.
                        File.Delete(dialog.FileName);
                    }

                    // check if backup files exist
                    string[] files = Directory.GetFiles(Path.GetDirectoryName(dialog.FileName), DatabaseManager.GetBackupFilesPattern(dialog.FileName));
                    if (files.Length > 0)
                    {
                        if (!Main.Prompt.AskWarningConfirmation("Some backup files already exist in the destination.\r\n\r\nDo you want to delete them?", PromptAction.Cancel))
                        {
                            Main.Prompt.ShowWarning("The database has not been moved.");
                            return;
                        }
                        else
                        {
                            foreach (string file in files)
                            {                            
                                File.Delete(file);
                            }
                        }
                    }

                    // set settings for restart
                    LocalSettings.MoveDatabaseFrom = Main.GetDatabasePath();
                    LocalSettings.MoveDatabaseTo = dialog.FileName;
                    // True only when the current path comes from Settings, the origin on which the
                    // move button is shown.
                    LocalSettings.MoveDatabaseSetting = Main.GetDatabaseReferenceSource() == DatabaseReferenceSource.Settings;
                    Main.Prompt.ShowMessage("The database file will be moved on the restart of the application.");
                }
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void databaseHelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Help.ShowHelp(HelpPage.Database, this);
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void externalCodeHelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Help.ShowHelp(HelpPage.Codes, this);
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Shows the channel choice again and hides the unpairing warning, since sync stays on.
        /// </summary>
        private void MobileSyncBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                mobileSyncChannelPanel.Visibility = Visibility.Visible;
                this.unpairingWarning.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Hides the channel choice and warns only when client keys exist, because saving with sync
        /// off calls StoreSettings.RemoveAllClients.
        /// </summary>
        private void MobileSyncBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                mobileSyncChannelPanel.Visibility = Visibility.Hidden;
                if (StoreSettings.HasAnyClientKey())
                {
                    this.unpairingWarning.Visibility = Visibility.Visible;
                }
                else
                {
                    this.unpairingWarning.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
        
        /// <summary>
        /// The layout depends on three inputs: the password box, the change box and whether a
        /// password is stored. Ticked with a stored password shows the change box and, only when it
        /// is ticked, the old and new fields; ticked with none shows only the new fields, labelled
        /// "Password"; unticked with a stored password shows only the old field, which Validate
        /// needs before removing protection; unticked with none hides the whole input panel.
        /// </summary>
        private void RefreshPasswordVisibility()
        {
            if (this.passwordBox.IsChecked == true)
            {
                passwordWarning.Visibility = Visibility.Visible;
                if (StoreSettings.HasStartupPassword)
                {
                    changePasswordBox.Visibility = Visibility.Visible;
                    if (changePasswordBox.IsChecked == true)
                    {
                        passwordInputPanel.Visibility = Visibility.Visible;
                        oldPasswordPanel.Visibility = Visibility.Visible;
                        newPassword1Panel.Visibility = Visibility.Visible;
                        newPassword2Panel.Visibility = Visibility.Visible;
                        
                        // The new-password labels are changed here because the same fields serve
                        // to set a first password and to replace an existing one.
                        newPassword1Label.Content = "New password";
                        newPassword2Label.Content = "Confirm new password";
                    }
                    else
                    {
                        passwordInputPanel.Visibility = Visibility.Hidden;
                        oldPasswordPanel.Visibility = Visibility.Hidden;
                        newPassword1Panel.Visibility = Visibility.Hidden;
                        newPassword2Panel.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    changePasswordBox.Visibility = Visibility.Hidden;
                    passwordInputPanel.Visibility = Visibility.Visible;
                    oldPasswordPanel.Visibility = Visibility.Hidden;

                    newPassword1Label.Content = "Password";
                    newPassword2Label.Content = "Confirm password";

                    newPassword1Panel.Visibility = Visibility.Visible;
                    newPassword2Panel.Visibility = Visibility.Visible;
                }
            }
            else
            {
                passwordWarning.Visibility = Visibility.Hidden;
                changePasswordBox.Visibility = Visibility.Hidden;

                if (StoreSettings.HasStartupPassword)
                {
                    passwordInputPanel.Visibility = Visibility.Visible;
                    oldPasswordPanel.Visibility = Visibility.Visible;
                    newPassword1Panel.Visibility = Visibility.Hidden;
                    newPassword2Panel.Visibility = Visibility.Hidden;
                }
                else
                {
                    passwordInputPanel.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Every password checkbox toggle reruns the full refresh, since each panel depends on both
        /// boxes together.
        /// </summary>
        private void PasswordBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.RefreshPasswordVisibility();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void PasswordBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.RefreshPasswordVisibility();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
        
        private void changePasswordBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.RefreshPasswordVisibility();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        private void changePasswordBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.RefreshPasswordVisibility();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
        
        private void recurrenceHelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Help.ShowHelp(HelpPage.Recurrence, this);
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
        
        /// <summary>
        /// F1 in the database path box opens the same help page as the database help button.
        /// </summary>
        private void DatabaseFilePathBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)
                {
                    Help.ShowHelp(HelpPage.Database, this);
                }
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        #endregion
    }
}
