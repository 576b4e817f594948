/*
 * Shows a dialog that exports work items from Main.Db to a CSV, XML or HTML file. The constructor
 * fills the export type, stylesheet type and XSLT template lists and restores the last choices
 * from LocalSettings. Only then does it attach the selection handlers, which simply rerun
 * RefreshControlsVisibility so that only the panels for the chosen type are shown. The export
 * button and the Return key both lead to Export. Export runs Validate, saves the current choices
 * back to LocalSettings, picks a filter (null for all items, otherwise CurrentFilter) and hands
 * the destination path to the matching exporter. On success the dialog closes with DialogResult
 * true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for ExportWindow.xaml
    /// </summary>
    public partial class ExportWindow : Window
    {
        protected WindowHelper helper;
        /// <summary>
        /// Filter used when the current-filter scope is checked; the caller sets it before showing
        /// the dialog. If it stays null, the exporters get null, which is the same value the
        /// all-items scope passes.
        /// </summary>
        public Filters.Filter CurrentFilter;


        public ExportWindow()
        {
            InitializeComponent();

            // *** intialize window
            this.helper = new WindowHelper(this);

            // *** layout
            this.typeBox.Items.Add(new ListItem(ExportType.Csv, "CSV"));
            // The order of these items matters: the SelectedIndex values 0, 1 and 2 below map to
            // CSV, XML and HTML.
            this.typeBox.Items.Add(new ListItem(ExportType.Xml, "XML"));
            this.typeBox.Items.Add(new ListItem(ExportType.Html, "HTML"));

            // Maps the saved export type to its list index. Csv and any other saved value fall
            // through to index 0.
            if (LocalSettings.LastExportType == ExportType.Html)
            {
                this.typeBox.SelectedIndex = 2;
            } else if (LocalSettings.LastExportType == ExportType.Xml)
            {
                this.typeBox.SelectedIndex = 1;
            } else {
                this.typeBox.SelectedIndex = 0;
            }

            // Attached only after the initial selection is set. Setting SelectedIndex above
            // therefore does not run RefreshControlsVisibility while stylesheetTypeBox is still
            // empty, and GetXmlStylesheetType needs an item to be selected there.
            this.typeBox.SelectionChanged += TypeBox_SelectionChanged;

            // Same rule as the type list: indices 0, 1 and 2 stand for None, Css and Xslt in the
            // mapping below.
            this.stylesheetTypeBox.Items.Add(new ListItem(XmlStyleSheetType.None, "- none -"));
            this.stylesheetTypeBox.Items.Add(new ListItem(XmlStyleSheetType.Css, "CSS"));
            this.stylesheetTypeBox.Items.Add(new ListItem(XmlStyleSheetType.Xslt, "XSLT"));

            if (LocalSettings.LastXmlStyleSheetType == XmlStyleSheetType.Xslt)
            {
                this.stylesheetTypeBox.SelectedIndex = 2;
            } else if (LocalSettings.LastXmlStyleSheetType == XmlStyleSheetType.Css)
            {
                this.stylesheetTypeBox.SelectedIndex = 1;
            } else {
                this.stylesheetTypeBox.SelectedIndex = 0;
            }

            this.stylesheetTypeBox.SelectionChanged += StylesheetTypeBox_SelectionChanged;

            this.InitXsltFileBox();

            // Any saved scope other than All checks the current-filter option.
            if (LocalSettings.LastExportScope == ExportScope.All)
            {
                this.allScopeBox.IsChecked = true;
            } else {
                this.currentFilterScopeBox.IsChecked = true;
            }

            // A setting that was never saved is null, so opening the folder defaults to on.
            this.openFolderBox.IsChecked = LocalSettings.LastOpenFolderAfterExport ?? true;

            // Called once by hand, because neither selection handler has run yet to set the
            // initial panel visibility.
            this.RefreshControlsVisibility();
        }

        private void StylesheetTypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.RefreshControlsVisibility();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Fills xsltFileBox with every *.xslt file found in the Templates subfolder and in the
        /// root of the app, data and database directories, in that order. Each item's value is the
        /// full path, and its label is the file name tagged with its source. GetFiles does not
        /// recurse here, so the Templates subfolder and its parent root list different files.
        /// </summary>
        private void InitXsltFileBox()
        {
            {
                // *** app directory
                var directory = System.IO.Path.Combine(IOHelper.GetAppDirectory(), "Templates");

                if (System.IO.Directory.Exists(directory))
                {
                    var list = System.IO.Directory.GetFiles(directory, "*.xslt");

                    foreach (var xsltFilePath in list)
                    {
                        this.xsltFileBox.Items.Add(new ListItem(xsltFilePath, System.IO.Path.GetFileName(xsltFilePath) + $" (app directory)"));
                    }
                }

                // *** app directory (templates are root directory)
                directory = IOHelper.GetAppDirectory();

                if (System.IO.Directory.Exists(directory))
                {
                    var list = System.IO.Directory.GetFiles(directory, "*.xslt");

                    foreach (var xsltFilePath in list)
                    {
                        this.xsltFileBox.Items.Add(new ListItem(xsltFilePath, System.IO.Path.GetFileName(xsltFilePath) + $" (app directory)"));
                    }
                }
            }

            {
                // *** data directory
                var directory = System.IO.Path.Combine(IOHelper.GetDataDirectory(false), "Templates");

                if (System.IO.Directory.Exists(directory))
                {
                    var list = System.IO.Directory.GetFiles(directory, "*.xslt");

                    foreach (var fileName in list)
                    {
                        this.xsltFileBox.Items.Add(new ListItem(fileName, System.IO.Path.GetFileName(fileName) + $" (data directory)"));
                    }
                }

                // *** data directory (templates are root directory)
                directory = IOHelper.GetDataDirectory(false);

                if (System.IO.Directory.Exists(directory))
                {
                    var list = System.IO.Directory.GetFiles(directory, "*.xslt");

                    foreach (var fileName in list)
                    {
                        this.xsltFileBox.Items.Add(new ListItem(fileName, System.IO.Path.GetFileName(fileName) + $" (data directory)"));
                    }
                }
            }
            // The database directory is searched only when it differs from the data directory,
            // compared case-insensitively. Otherwise the same templates would be listed twice
            // under different labels.
            if (string.Compare(IOHelper.GetDataDirectory(false), IOHelper.GetDatabaseDirectory(), true) != 0)
                {
                // *** database directory
                var directory = System.IO.Path.Combine(IOHelper.GetDatabaseDirectory(), "Templates");

                if (System.IO.Directory.Exists(directory))
                {
                    var list = System.IO.Directory.GetFiles(directory, "*.xslt");

                    foreach (var fileName in list)
                    {
                        this.xsltFileBox.Items.Add(new ListItem(fileName, System.IO.Path.GetFileName(fileName) + $" (database directory)"));
                    }
                }

                // *** database directory (templates are root directory)
                directory = IOHelper.GetDatabaseDirectory();

                if (System.IO.Directory.Exists(directory))
                {
                    var list = System.IO.Directory.GetFiles(directory, "*.xslt");

                    foreach (var fileName in list)
                    {
                        this.xsltFileBox.Items.Add(new ListItem(fileName, System.IO.Path.GetFileName(fileName) + $" (database directory)"));
                    }
                }
            }

            // With no templates found, nothing is selected. GetXsltFilePath then returns an empty
            // string, which Validate rejects for HTML exports.
            if (this.xsltFileBox.Items.Count > 0)
            {
                this.xsltFileBox.SelectedIndex = 0;
            }
        }

        private void TypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.RefreshControlsVisibility();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Shows each panel only for the type that uses it. XML with CSS shows the stylesheet type
        /// panel and the stylesheet text panel. XML with None shows only the type panel. HTML shows
        /// only the XSLT file panel. CSV shows none of them.
        /// </summary>
        private void RefreshControlsVisibility()
        {
            var type = this.GetExportType();
            var stylesheetType = this.GetXmlStylesheetType();

            this.stylesheetTypePanel.Visibility = type == ExportType.Xml ? Visibility.Visible : Visibility.Collapsed;
            this.xsltFilePanel.Visibility = type == ExportType.Html ? Visibility.Visible : Visibility.Collapsed;
            this.stylesheetPanel.Visibility = (type == ExportType.Xml && stylesheetType != XmlStyleSheetType.None ? Visibility.Visible : Visibility.Collapsed);
        }

        private ExportType GetExportType()
        {
            // Assumes an item is selected in typeBox; unlike GetXsltFilePath, this has no null
            // check on the selection. A null item value falls back to Csv.
            return (ExportType)(((ListItem)this.typeBox.SelectedValue).Value ?? ExportType.Csv);
        }

        private string GetXsltFilePath()
        {
            // Uses ?. because xsltFileBox may be empty, in which case this returns an empty string
            // instead of throwing.
            return (string)(((ListItem)this.xsltFileBox.SelectedValue)?.Value ?? string.Empty);
        }

        private XmlStyleSheetType GetXmlStylesheetType()
        {
            return (XmlStyleSheetType)(((ListItem)this.stylesheetTypeBox.SelectedValue).Value ?? XmlStyleSheetType.None);
        }

        /// <summary>
        /// Checks the inputs in order and stops at the first problem, focusing the control involved
        /// and returning false. The checks are a destination path, permission to overwrite an
        /// existing file, and for HTML an XSLT path that exists.
        /// </summary>
        protected bool Validate()
        {
            // *** pick export type
            var type = this.GetExportType();

            // *** destination file
            if (string.IsNullOrWhiteSpace(this.filePathBox.Text.Trim()))
            {
                // A blank destination first opens the save dialog. The error below appears only if
                // the user cancels that dialog too.
                this.filePathBox.Text = this.PickDestinationFilePath();
            }

            if (string.IsNullOrWhiteSpace(this.filePathBox.Text.Trim()))
            {
                Main.Prompt.ShowError("Destination file is required.");
                this.filePathBox.Focus();
                return false;
            }

            // This is the only overwrite check, since PickDestinationFilePath turns off the save
            // dialog's own overwrite prompt. Declining leaves the dialog open.
            if (System.IO.File.Exists(this.filePathBox.Text.Trim()) && !Main.Prompt.AskWarningConfirmation("The destination file already exists.\r\n\r\nDo you want to overwrite it?", PromptAction.Cancel))
            {
                this.filePathBox.Focus();
                return false;
            }

            if (type == ExportType.Html)
            {
                // Empty when no template was found or none is selected.
                if (string.IsNullOrEmpty(this.GetXsltFilePath()))
                {
                    Main.Prompt.ShowError("Xslt file is required.");
                    this.xsltFileBox.Focus();
                    return false;
                }

                if (!System.IO.File.Exists(this.GetXsltFilePath()))
                {
                    Main.Prompt.ShowError("The Xslt file does not exist.");
                    this.xsltFileBox.Focus();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Any exception from validation, export or opening the folder is shown to the user, and
        /// the window stays open.
        /// </summary>
        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Export();
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Settings are saved after validation but before the exporter runs. The chosen options are
        /// therefore remembered even when the export throws.
        /// </summary>
        protected void Export()
        {
            if (!this.Validate())
            {
                return;
            }

            LocalSettings.LastOpenFolderAfterExport = this.openFolderBox.IsChecked.Value;
            LocalSettings.LastExportType = this.GetExportType();
            LocalSettings.LastXmlStyleSheetType = this.GetXmlStylesheetType();
            // An unchecked or null all-items box counts as the current-filter scope.
            LocalSettings.LastExportScope = this.allScopeBox.IsChecked.GetValueOrDefault() ? ExportScope.All : ExportScope.CurrentFilter;

            // *** filter
            Filters.Filter filter = this.allScopeBox.IsChecked.GetValueOrDefault() ? null : this.CurrentFilter;

            // *** xml
            if (this.GetExportType() == ExportType.Xml)
            {
                // The stylesheet text is trimmed and passed with the stylesheet type. The text
                // panel is visible only when the type is not None.
                var xmlExporter = new XmlExporter(Main.Db, filter, this.GetXmlStylesheetType(), this.stylesheetBox.Text.Trim());
                xmlExporter.ExportToFile(this.filePathBox.Text);
                Main.Prompt.ShowMessage(xmlExporter.ExportedCount.ToString() + " work item/s exported.");
            } else if (this.GetExportType() == ExportType.Html)
            {
                // *** Html
                var xmlExporter = new HtmlExporter(Main.Db, filter, this.GetXsltFilePath());
                xmlExporter.ExportToFile(this.filePathBox.Text);
                Main.Prompt.ShowMessage(xmlExporter.ExportedCount.ToString() + " work item/s exported.");
            } else {
                // *** csv
                var csvExporter = new CsvExporter(Main.Db, filter);
                csvExporter.ExportToFile(this.filePathBox.Text);
                // Every branch reports the exporter's ExportedCount, for example "12 work item/s
                // exported."
                Main.Prompt.ShowMessage(csvExporter.ExportedCount.ToString() + " work item/s exported.");
            }

            // *** (optionally) open folder
            if (this.openFolderBox.IsChecked.GetValueOrDefault())
            {
                // Reached only when the export did not throw, so the folder is opened with the new
                // file selected.
                Common.IOEx.OpenDirectoryAndSelectFile(this.filePathBox.Text);
            }

            // Setting DialogResult on a modal window returns true to the ShowDialog caller.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Runs the base handling first and skips keys a control has already marked handled. Escape
        /// cancels the dialog. Return goes through exportButton_Click, so errors get the same
        /// prompt as a button click.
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
            } else if (e.Key == Key.Return)
            {
                this.exportButton_Click(this, e);
            }
        }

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

        private void filePathSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = this.PickDestinationFilePath();
                if (!string.IsNullOrEmpty(path))
                {
                    this.filePathBox.Text = path;
                }
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Opens a save dialog whose default name, extension and filter follow the current export
        /// type, for example "Work items.xml" for XML. Returns the chosen path, or an empty string
        /// when the dialog is cancelled.
        /// </summary>
        private string PickDestinationFilePath()
        {
            // *** pick file
            var dialog = new Microsoft.Win32.SaveFileDialog();

            dialog.Title = "Select destination";
            // The destination may be a new file, but its folder must exist.
            dialog.CheckFileExists = false;
            dialog.CheckPathExists = true;
            // Disabled because Validate asks about overwriting itself.
            dialog.OverwritePrompt = false;
            dialog.AddExtension = true;

            if (this.GetExportType() == ExportType.Html)
            {
                dialog.FileName = "Work items.html";
                dialog.DefaultExt = ".html";
                dialog.Filter = $"HTML|*.html";
            } else if (this.GetExportType() == ExportType.Xml)
            {
                dialog.FileName = "Work items.xml";
                dialog.DefaultExt = ".xml";
                dialog.Filter = $"XML|*.xml";
            } else {
                dialog.FileName = "Work items.csv";
                dialog.DefaultExt = ".csv";
                dialog.Filter = $"CSV|*.csv";
            }

            var dialogResult = dialog.ShowDialog();

            // ShowDialog returns a nullable bool; only an explicit true counts as a choice.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                return dialog.FileName;
            }
            else
            {
                return string.Empty;
            }
        }

        private void stylesheetHelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Help.ShowHelp(HelpPage.Export, this);
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Lets F1 in the stylesheet text box open the same help page as the help button.
        /// </summary>
        private void stylesheetBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)
                {
                    Help.ShowHelp(HelpPage.Export, this);
                }
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }
    }
}
