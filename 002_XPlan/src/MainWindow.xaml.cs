/*
 * Main window of a kanban work-item board. It wires the toolbar, menus, search box and view panel
 * to a kanban control. It builds a Filter from the selected view plus the typed search text, and
 * hands that filter and the view's row grouping to the kanban before refreshing it. CursorEx busy
 * state is requested during refreshes and kanban progress, and most input handlers ignore clicks
 * and keys while busy. The left view panel is shown or hidden by resizing grid columns, and its
 * width and collapsed state are kept in LocalSettings. OnInitialized wires everything and does the
 * first refresh; OnSourceInitialized then restores the panel state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Common;
using Framework;
using XPlan.Filters;

namespace XPlan
{
	public partial class MainWindow: Window
	{
		#region constructor

		/// <summary>
		/// Lower bound for the view panel column while shown. HideView resets MinWidth to 0,
		/// because otherwise this minimum would stop the column from collapsing to zero.
		/// </summary>
		private const int minViewPanelWidth=128;
		/// <summary>
		/// Width of grid column 1, which holds the splitter, while the panel is shown; HideView
		/// sets that column to 0.
		/// </summary>
		private const int splitterWidth=6;

		protected WindowHelper helper = null;

		public MainWindow()
		{
			InitializeComponent();
			helper=new WindowHelper(this);
		}

		#endregion

		#region properties

		/// <summary>
		/// Gates the leftPanelButton Checked/Unchecked handlers. It stays false while
		/// OnSourceInitialized sets IsChecked from settings, so that change does not run ShowView
		/// or HideView a second time.
		/// </summary>
		protected bool viewToggleEnabled=false;

		/// <summary>
		/// Built once in OnInitialized and attached to the kanban panel; holds a single entry that
		/// adds a new work item.
		/// </summary>
		protected ContextMenu freeContextMenu=null;

		#endregion

		#region event handlers

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			try
			{
				Main.Log.LogBegin(LogLevel.Debug, "Begin of MainWindow.OnInitialized.");

				// set title - database path...
				if(!string.IsNullOrWhiteSpace(App.CommandLineArgs.DatabasePath))
				{
					// The suffix appears only when a database path was given on the command line,
					// but the shown text comes from Main.GetDatabasePath rather than the raw
					// argument.
					Title+=" - "+Main.GetDatabasePath();
				}

				// hook up main events
				this.ContentRendered+=new EventHandler(MainWindow_ContentRendered);
				this.searchBox.KeyUp+=new KeyEventHandler(SearchBox_KeyUp);
				this.deleteSearchButton.Click+=new RoutedEventHandler(DeleteSearchButton_Click);
				this.searchSyntaxHelpButton.Click+=new RoutedEventHandler(SearchSyntaxHelpButton_Click);

				// hook-up option menu events
				this.optionsButton.ContextMenu.PlacementTarget=this.optionsButton;
				this.EditViewsMenuItem.Click+=new RoutedEventHandler(EditViewsMenuItem_Click);
				this.EditTagsMenuItem.Click+=new RoutedEventHandler(EditTagsMenuItem_Click);
				this.EditStatesMenuItem.Click+=new RoutedEventHandler(EditStatesMenuItem_Click);
				this.EditTypesMenuItem.Click+=new RoutedEventHandler(EditTypesMenuItem_Click);
				this.EditSequencesMenuItem.Click+=new RoutedEventHandler(EditSequencesMenuItem_Click);
				// The click handler is attached either way; only visibility depends on whether
				// sequence configuration is available.
				this.EditSequencesMenuItem.Visibility=(Main.IsSequenceConfigAvailable ? Visibility.Visible : Visibility.Collapsed);
				this.CheckUpgradeItem.Click+=new RoutedEventHandler(CheckUpgradeItem_Click);
				// The application-folder entry is shown and gets a handler only when the Lab flag
				// is set on the command line.
				if(App.CommandLineArgs.Lab)
				{
					this.OpenApplicationFolderMenuItem.Visibility=Visibility.Visible;
					this.OpenApplicationFolderMenuItem.Click+=new RoutedEventHandler(OpenApplicationFolderMenuItem_Click);
				}
				else
				{
					this.OpenApplicationFolderMenuItem.Visibility=Visibility.Collapsed;
				}
				this.OpenDatabaseFolderMenuItem.Click+=new RoutedEventHandler(OpenDatabaseFolderMenuItem_Click);
				this.OpenLogFolderMenuItem.Click+=new RoutedEventHandler(OpenLogFolderMenuItem_Click);
				this.OptionsMenuItem.Click+=new RoutedEventHandler(OptionsMenuItem_Click);

				// hook-up tools menu events
				this.toolsButton.ContextMenu.PlacementTarget=this.toolsButton;
				this.ExportMenuItem.Click+=new RoutedEventHandler(ExportMenuItem_Click);

				// hook-up major controls
				this.viewPanel.SelectionChanged+=new EventHandler(viewPanel_SelectionChanged);
				// Views must be loaded first, because the name box, base filter text, search
				// layout, Filter and RowGrouping below all read the selected view.
				this.viewPanel.UpdateViews();
				this.viewNameBox.Text=XView.GetName(this.viewPanel.GetSelectedId());
				this.RefreshBaseFilterText();
				this.RefreshSearchLayout();
				this.kanban.ProgressChange+=new ProgressEventHandler(kanban_ProgressChange);
				this.kanban.NewFilter+=new NewFilterEventHandler(kanban_NewFilter);
				this.kanban.Filter=this.GetFilter();
				this.kanban.RowGrouping=this.GetGrouping();
				// The kanban now holds the current filter, so Apply starts disabled; typing in the
				// search box re-enables it through SetFilterChanged.
				this.ClearFilterChanged();

				// set context menu
				this.InitFreeContextMenu();
				this.kanbanPanel.ContextMenu=this.freeContextMenu;
				this.kanbanPanel.ContextMenuOpening+=new ContextMenuEventHandler(KanbanPanel_ContextMenuOpening);

				// do the first refresh...
				Main.Log.LogStep(LogLevel.Debug, "First refreshing...");
				// Any exception during setup or this first load goes to the catch below. The
				// window stays open with whatever was wired up to that point.
				this.Refresh();

				Main.Log.LogEnd(LogLevel.Debug, "End of MainWindow.OnInitialized.");
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		/// <summary>
		/// Marking the event handled keeps the empty-area menu from opening while the kanban is
		/// busy.
		/// </summary>
		private void KanbanPanel_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			if(CursorEx.IsBusy)
			{
				e.Handled=true;
				return;
			}
		}

		private void InitFreeContextMenu()
		{
			this.freeContextMenu=new ContextMenu();

			MenuItem newItem=new MenuItem();
			newItem.Header="Add new work item...";
			newItem.Click+=new RoutedEventHandler(Void_Click);
			ResourcesHelper.TrySetMenuItemIcon(newItem, ResourceImage.Add);

			this.freeContextMenu.Items.Add(newItem);
		}

		/// <summary>
		/// Click handler of the context menu's add entry. It ignores the click while busy;
		/// otherwise AddNew runs its license checks before creating the item.
		/// </summary>
		private void Void_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(CursorEx.IsBusy)
				{
					e.Handled=true;
					return;
				}

				this.AddNew();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		#endregion

		#region GetGrouping, RefreshBaseFilterText

		/// <summary>
		/// A selected id above zero means a real view is selected and its grouping is used. Zero or
		/// a negative id gives ViewGrouping.None.
		/// </summary>
		private ViewGrouping GetGrouping()
		{
			if(this.viewPanel.GetSelectedId()>0)
			{
				return this.viewPanel.GetSelectedView().RowGrouping;
			}
			else
			{
				return ViewGrouping.None;
			}
		}

		/// <summary>
		/// Shows the selected view's filter as text. GetViewFilterText gives null when there is no
		/// view filter. A changed text raises baseSearchBox_TextChanged, which reruns
		/// RefreshSearchLayout.
		/// </summary>
		private void RefreshBaseFilterText()
		{
			string base_filter_text="";
			base_filter_text=this.GetViewFilterText();

			this.baseSearchBox.Text=base_filter_text;
		}

		#endregion

		#region OpenLogFolderMenuItem_Click

		private void OpenLogFolderMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				IOEx.OpenDirectory(IOHelper.GetLogDirectory(false));
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region OpenDatabaseFolderMenuItem_Click

		private void OpenDatabaseFolderMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The folder is derived from the full database file path, so it is the directory
				// that contains the database file.
				IOEx.OpenDirectory(System.IO.Path.GetDirectoryName(Main.GetDatabasePath()));
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		#endregion

		#region OpenApplicationFolderMenuItem_Click

		private void OpenApplicationFolderMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				IOEx.OpenDirectory(IOHelper.GetAppDirectory());
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		#endregion

		#region OnSourceInitialized, OnClosing

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			try
			{

				// load setting
				this.viewToggleEnabled=false;
				// A null ViewPanelCollapsed counts as not collapsed, so the button is checked and
				// ShowView runs. Only an explicit true hides the panel.
				this.leftPanelButton.IsChecked=!LocalSettings.ViewPanelCollapsed.GetValueOrDefault();

				if(LocalSettings.ViewPanelCollapsed==true)
				{
					this.HideView();
				}
				else
				{
					this.ShowView();
				}
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			finally
			{
				// Reached even after an error, so later toggles of leftPanelButton do show and
				// hide the panel.
				this.viewToggleEnabled=true;
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			// The width is stored only while the column is open. A collapsed panel keeps its
			// earlier saved width. Example: a 300 px column saves 300 and collapsed=false; a 0 px
			// column saves only collapsed=true.
			if(this.grid.ColumnDefinitions[0].Width.Value>0)
			{
				LocalSettings.ViewPanelWidth=(int)this.grid.ColumnDefinitions[0].Width.Value;
				LocalSettings.ViewPanelCollapsed=false;
			}
			else
			{
				LocalSettings.ViewPanelCollapsed=true;
			}
		}
		#endregion

		#region MainWindow_ContentRendered

		private void MainWindow_ContentRendered(object sender, EventArgs e)
		{
			try
			{
				TipsManager.Show(this);
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		#endregion

		#region CheckUpgradeItem_Click

		private void CheckUpgradeItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// A true result closes this window; false leaves everything as it was.
				if(UpgradeManager.CheckUpgrade(false))
				{
					this.Close();
				}
				else
				{
					return;
				}
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region EditTypesMenuItem_Click, EditSequencesMenuItem_Click, EditStatesMenuItem_Click
		/// <summary>
		/// The type, sequence and state editors follow one pattern: a read license check, a modal
		/// dialog owned by this window, then a kanban refresh only when the form reports Changed.
		/// Exceptions from the check or dialog are shown by the catch.
		/// </summary>
		private void EditTypesMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Main.License.CheckRead();

				TypesEditForm form=new TypesEditForm();
				form.Owner=this;
				form.ShowDialog();

				if(form.Changed)
				{
					this.Refresh();
				}
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void EditSequencesMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Main.License.CheckRead();

				SequencesEditForm form=new SequencesEditForm();
				form.Owner=this;
				form.ShowDialog();

				if(form.Changed)
				{
					this.Refresh();
				}
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void EditStatesMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Main.License.CheckRead();

				StatesEditForm form=new StatesEditForm();
				form.Owner=this;
				form.ShowDialog();

				if(form.Changed)
				{
					this.Refresh();
				}
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region helpButton_Click, aboutButton_Click

		private void helpButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Help.ShowHelp(HelpPage.Index, this);
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void aboutButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Unlike the help button, the about page is not opened while busy.
				if(CursorEx.IsBusy)
				{
					e.Handled=true;
					return;
				}

				Help.ShowHelp(HelpPage.About, this);
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void SearchSyntaxHelpButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Help.ShowHelp(HelpPage.SearchSyntax, this);
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region OptionsMenuItem_Click

		private void OptionsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				OptionsWindow options_window=new OptionsWindow();
				options_window.Owner=this;
				bool? open=options_window.ShowDialog();

				// ShowDialog returns bool?. Only an explicit true reloads the view list and
				// refreshes; false or null leaves the board untouched.
				if(open!=null && open.Value==true)
				{
					this.viewPanel.UpdateViews();
					this.Refresh();
				}
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		#endregion

		#region EditViewsMenuItem_Click

		private void EditViewsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Main.License.CheckRead();

				ViewsEditForm edit_form=new ViewsEditForm();
				// The views editor gets no Owner. The view list is reloaded whether or not
				// anything changed.
				edit_form.ShowDialog();
				this.viewPanel.UpdateViews();

				if(edit_form.Changed)
				{
					// Forced, so the kanban reloads even if the recomputed filter and grouping
					// compare equal to the current ones.
					this.ApplyFilter(true);
				}
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region ExportMenuItem_Click

		private void ExportMenuItem_Click(object sender,RoutedEventArgs e)
		{
			try
			{
				Main.License.CheckRead();

				ExportWindow form=new ExportWindow();
				// The filter is recomputed from the current view and search text. It can differ
				// from the applied one if the search text was edited but not applied. A parse
				// error in the search text throws here and is shown.
				form.CurrentFilter=this.GetFilter();
				form.ShowDialog();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region EditTagsMenuItem_Click

		private void EditTagsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Main.License.CheckRead();

				TagsEditForm form=new TagsEditForm();
				form.Owner=this;
				form.ShowDialog();

				// Only edits or removals trigger a refresh.
				if(form.Edited || form.Removed)
				{
					this.Refresh();
				}
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region kanban_NewFilter

		private void kanban_NewFilter(object sender, NewFilterEventArgs e)
		{
			try
			{
				// The kanban proposes filter text; it replaces whatever was typed, and ApplyFilter
				// skips the reload if the result equals the current filter.
				this.searchBox.Text=e.Filter;
				this.ApplyFilter();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region DeleteSearchButton_Click

		private void DeleteSearchButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.searchBox.Text="";
				// An empty search leaves only the view filter, or no filter at all when no view
				// filter exists.
				this.ApplyFilter();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region viewPanel_SelectionChanged

		private void viewPanel_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				// view name
				this.viewNameBox.Text=XView.GetName(viewPanel.GetSelectedId());

				// view filter text
				this.RefreshBaseFilterText();

				// screen layout and apply
				this.RefreshSearchLayout();
				this.ApplyFilter();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region SearchBox_KeyUp

		private void SearchBox_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				// Delete and plus keys are marked handled here so the KeyUp does not bubble to
				// Window_KeyUp. There HandleHotKey would delete the selected work item or add a
				// new one while the user is editing text.
				if(e.Key==Key.Delete || e.Key == Key.OemPlus || e.Key == Key.Add)
				{
					e.Handled = true;
				}
				else if(e.Key == Key.F1)
				{
					e.Handled = true;
					Help.ShowHelp(HelpPage.SearchSyntax, this);
				}
				else if(e.Key == Key.F2)
				{
					e.Handled = true;
					this.EditSearch();
				}
				else if(e.Key == Key.Return)
				{
					e.Handled = true;
					this.ApplyFilter();
				}
				else
				{
					// Other keys still go through HandleHotKey, so Ctrl+Tab toggles the view panel
					// from here too.
					e.Handled = this.HandleHotKey(e.Key);
				}
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region kanban_ProgressChange

		private void kanban_ProgressChange(object sender, ProgressEventArgs e)
		{
			// Busy is requested on Running and released on any other state. This makes the busy
			// guards in the handlers block input while the kanban works.
			if(e.State==ProgressState.Running)
			{
				this.statusBar.Background=new SolidColorBrush(Colors.Yellow);
				this.statusBar.Foreground=new SolidColorBrush(Colors.Black);

				CursorEx.RequestBusy();
			}
			else if(e.State==ProgressState.Error)
			{
				this.statusBar.Background=new SolidColorBrush(Colors.Red);
				this.statusBar.Foreground=new SolidColorBrush(Colors.Yellow);

				CursorEx.ReleaseBusy();
			}
			else
			{
				// Any state other than Running or Error restores the default system-colored status
				// bar.
				this.statusBar.Background=new SolidColorBrush(SystemColors.ControlColor);
				this.statusBar.Foreground=new SolidColorBrush(Colors.Black);

				CursorEx.ReleaseBusy();
			}
			this.statusBox.Text=e.Message;
		}
		#endregion

		#region Refresh

		/// <summary>
		/// Busy is requested for the whole reload, and the finally releases it even when
		/// kanban.Refresh throws. The exception then reaches the caller's catch. The count box is
		/// cleared first, so a failed refresh leaves it empty. A result of 12 shows "12 item/s".
		/// </summary>
		protected void Refresh()
		{
			try
			{
				CursorEx.RequestBusy();

				this.statusCountBox.Text="";				
				this.kanban.Refresh();
				this.statusCountBox.Text=this.kanban.Count.ToString()+" item/s";
			}
			finally
			{
				CursorEx.ReleaseBusy();
			}
		}

		#endregion

		#region addButton_Click

		private void addButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(CursorEx.IsBusy)
				{
					e.Handled=true;
					return;
				}

				this.AddNew();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		/// <summary>
		/// The write check and the add check, given the current total of work items, both run
		/// before the kanban creates anything. Their exceptions reach the caller's catch;
		/// HandleHotKey callers rely on their own caller for that.
		/// </summary>
		private void AddNew()
		{
			Main.License.CheckWrite();
			Main.License.CheckAdd(Main.GetTotalWorkItems());

			this.kanban.NewWorkItem();
		}
		#endregion

		#region optionsButton_Click

		private void optionsButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(CursorEx.IsBusy)
				{
					e.Handled=true;
					return;
				}

				// PlacementTarget, set in OnInitialized, positions the menu at the button on a
				// normal click.
				this.optionsButton.ContextMenu.IsOpen=true;
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion
		
		#region toolsButton_Click

		private void toolsButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(CursorEx.IsBusy)
				{
					e.Handled=true;
					return;
				}

				this.toolsButton.ContextMenu.IsOpen=true;
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region ApplyFilter, GetFilter, GetViewFilter

		private void ApplyFilter(bool forceRefresh=false)
		{
			Main.Log.Log(LogType.Info, 103, LogLevel.Full, "Begin of MainWindow.ApplyFilter.");

			Filter old_filter=this.kanban.Filter;
			// GetFilter runs before the changed flag is cleared. A parse error thrown from it
			// leaves Apply enabled and the kanban untouched.
			Filter new_filter=this.GetFilter();

			ViewGrouping old_grouping=this.kanban.RowGrouping;
			ViewGrouping new_grouping=this.GetGrouping();

			// reset filter changed flag
			this.ClearFilterChanged();

			// no change?
			if(forceRefresh==false)
			{
				// A refresh is skipped when both filters are null or both are Equals, and the
				// grouping is the same. If only one side is null, the filters count as different
				// and the kanban refreshes.
				if(old_filter==null && new_filter==null && old_grouping==new_grouping)
				{
					// ignore refresh...
					return;
				}
				else if(old_filter!=null && new_filter!=null && old_filter.Equals(new_filter) && old_grouping==new_grouping)
				{
					// ignore refresh
					return;
				}
			}

			// set new filter and grouping
			this.kanban.Filter=new_filter;
			// Filter and grouping are stored on the kanban before Refresh, so the reload uses
			// them.
			this.kanban.RowGrouping=new_grouping;

			this.Refresh();

			Main.Log.Log(LogType.Info, 105, LogLevel.Full, "End of MainWindow.ApplyFilter.");
		}

		private Filter GetFilter()
		{
			#region init

			Filter view_filter=null;
			Filter custom_filter=null;

			// parser...
			FilterParser parser=new FilterParser();

			#endregion

			#region overall

			// An "all:" prefix, in any case and after trimming, makes the search text the whole
			// filter and ignores the selected view. "ALL: x" passes " x" to the parser.
			if(this.searchBox.Text.Trim().ToLower().StartsWith("all:"))
			{
				custom_filter=parser.Parse(this.searchBox.Text.Trim().Substring(4));
				return custom_filter;
			}

			#endregion

			#region views

			// view parsing
			view_filter=this.GetViewFilter();
			// Parse errors propagate, because GetCustomFilter is called without hiding exceptions.
			custom_filter=this.GetCustomFilter();

			// filter options
			if(view_filter!=null && custom_filter==null)
			{
				return view_filter;
			}
			else if(view_filter==null && custom_filter!=null)
			{
				return custom_filter;
			}
			else if(view_filter!=null && custom_filter!=null)
			{
				// With both filters present, items must match the view's filter and the typed
				// search. A null result means no filtering at all.
				return new AndFilter(view_filter,custom_filter);
			}
			else
			{

				return null;
			}

			#endregion
		}

		private Filter GetViewFilter()
		{
			XView view=this.viewPanel.GetSelectedView();
			if(view!=null)
			{
				return view.GetFilter();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Text shown in the base search box; null when the selected view has no filter.
		/// </summary>
		private string GetViewFilterText()
		{
			Filter filter=this.GetViewFilter();
			if(filter!=null)
			{
				return filter.ToString();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// With hideExceptions true, a parse error yields null, just like having no filter.
		/// Otherwise the bare throw rethrows the original exception with its stack.
		/// </summary>
		private Filter GetCustomFilter(bool hideExceptions=false)
		{
			try
			{
				// parser...
				FilterParser parser=new FilterParser();

				// add filter
				return parser.Parse(this.searchBox.Text);
			}
			catch(Exception)
			{
				if(hideExceptions)
				{
					return null;
				}
				else
				{
					throw;
				}
			}
		}

		#endregion

		#region Window_KeyUp, HandleHotKey

		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				// Window-level hot keys are ignored while the kanban is busy.
				if(CursorEx.IsBusy)
				{
					e.Handled=true;
					return;
				}

				e.Handled=this.HandleHotKey(e.Key);
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		/// <summary>
		/// Handles the hot keys in the window.
		/// If the key is not a hotkey then false is returned.
		/// </summary>
		/// <param name="key">Key to check.</param>
		/// <returns>True if the key is a hot key that was handled, otherwise false.</returns>
		private bool HandleHotKey(Key key)
		{
			if(key == Key.Delete)
			{
				// delete selected item...
				this.kanban.Remove();
				return true;
			}
			else if(key == Key.Return || key==Key.F2)
			{
				// edit selected item...
				this.kanban.Edit();
				return true;
			}
			else if(key == Key.Add || key==Key.OemPlus)
			{
				// add new item...
				this.AddNew();
				return true;
			}
			else if(key == Key.F1)
			{
				// open help...
				Help.ShowHelp(HelpPage.Index, this);
				return true;
			}
			else if(key == Key.Tab && Keyboard.Modifiers == ModifierKeys.Control)
			{
				// switch option panel
				this.leftPanelButton.IsChecked=!this.leftPanelButton.IsChecked;
				return true;
			}

			return false;
		}

		#endregion

		#region LeftPanelButton_Checked

		private void LeftPanelButton_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				if(CursorEx.IsBusy)
				{
					e.Handled=true;
					return;
				}

				// During the startup restore the toggle is off, so only user toggles reach
				// ShowView here.
				if(this.viewToggleEnabled==true)
				{
					this.ShowView();
				}
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region HideView

		protected void HideView()
		{
			// The current width is saved only while positive, so hiding an already hidden panel
			// keeps the last real width. The view panel itself stays visible and is clipped by the
			// zero-width column.
			if(this.grid.ColumnDefinitions[0].Width.Value>0)
			{
				LocalSettings.ViewPanelWidth=(int)this.grid.ColumnDefinitions[0].Width.Value;
			}
			LocalSettings.ViewPanelCollapsed=true;

			this.grid.ColumnDefinitions[0].MinWidth=0;
			this.grid.ColumnDefinitions[0].Width=new GridLength(0,GridUnitType.Pixel);
			this.splitter.IsEnabled=false;
			this.splitter.Margin=new Thickness(0);
			this.grid.ColumnDefinitions[1].Width=new GridLength(0,GridUnitType.Pixel);
		}
		#endregion

		#region ShowView

		protected void ShowView()
		{
			this.viewPanel.Visibility=Visibility.Visible;

			this.grid.ColumnDefinitions[0].MinWidth=minViewPanelWidth;
			// Restores the saved width, or 256 px when none was saved. A saved width below 128 is
			// raised by the MinWidth set above, so 100 would display as 128.
			this.grid.ColumnDefinitions[0].Width=new GridLength(LocalSettings.ViewPanelWidth ?? 256,GridUnitType.Pixel);
			LocalSettings.ViewPanelCollapsed=false;

			this.splitter.IsEnabled=true;
			this.splitter.Visibility=Visibility.Visible;
			this.splitter.Margin=new Thickness(1,0,1,0);
			this.grid.ColumnDefinitions[1].Width=new GridLength(splitterWidth,GridUnitType.Pixel);
		}
		#endregion

		#region LeftPanelButton_Unchecked

		private void LeftPanelButton_Unchecked(object sender, RoutedEventArgs e)
		{
			try
			{
				// Unlike showing, hiding the panel is not blocked by the busy check.
				if(this.viewToggleEnabled==true)
				{
					this.HideView();
				}
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion
		
		#region ViewNameBox_MouseDoubleClick

		private void ViewNameBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if(CursorEx.IsBusy)
				{
					e.Handled=true;
					return;
				}

				this.viewPanel.EditSelected();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region baseSearchBox_TextChanged

		private void baseSearchBox_TextChanged(object sender,TextChangedEventArgs e)
		{
			try
			{
				this.RefreshSearchLayout();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void RefreshSearchLayout()
		{
			try
			{
				int view_id=this.viewPanel.GetSelectedId();
				// The edit-view button is shown only when a real view, with an id above zero, is
				// selected.
				this.editViewButton.Visibility=(view_id>0 ? Visibility.Visible : Visibility.Collapsed);

				if(this.GetViewFilter()==null)
				{
					this.viewNameBox.Visibility=Visibility.Visible;
					this.viewNameBox.Opacity=1;
					this.baseSearchBox.Visibility=Visibility.Visible;
					this.baseSearchBox.Opacity=1;
					this.customSearchLabel.Visibility=Visibility.Visible;
					this.customSearchLabel.Content="Filter by";
				}
				else if(this.searchBox.Text.ToLower().StartsWith("all:"))
				{
					this.viewNameBox.Visibility=Visibility.Visible;
					this.viewNameBox.Opacity=.4;
					this.baseSearchBox.Visibility=Visibility.Visible;
					this.baseSearchBox.Opacity=.4;
					this.customSearchLabel.Visibility=Visibility.Visible;
					this.customSearchLabel.Content="Filter by (over all)";
				}
				else
				{
					this.viewNameBox.Visibility=Visibility.Visible;
					this.viewNameBox.Opacity=1;
					this.baseSearchBox.Visibility=Visibility.Visible;
					this.baseSearchBox.Opacity=1;
					this.customSearchLabel.Visibility=Visibility.Visible;
					this.customSearchLabel.Content="AND filter by";
				}
				// Any non-empty text, whitespace included, enables the clear button. Any exception
				// in this method is swallowed and leaves the previous layout in place.
				this.deleteSearchButton.IsEnabled=!string.IsNullOrEmpty(this.searchBox.Text);
			}
			catch
			{
			}
		}
		
		private void searchBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				this.RefreshSearchLayout();
				// Typing only updates the layout and enables Apply. The filter takes effect on
				// Return, the Apply button or another path that calls ApplyFilter.
				this.SetFilterChanged();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void BaseSearchBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if(CursorEx.IsBusy)
				{
					e.Handled=true;
					return;
				}

				this.viewPanel.EditSelected();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		
		/// <summary>
		/// The Apply button's enabled state is the only record that the search text differs from
		/// the applied filter.
		/// </summary>
		private void SetFilterChanged()
		{
			this.applyButton.IsEnabled=true;
		}

		private void ClearFilterChanged()
		{
			this.applyButton.IsEnabled=false;
		}

		private void applyFilterButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Forced, so Apply reloads the kanban even when the filter is unchanged.
				this.ApplyFilter(true);
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region editViewButton_Click

		private void editViewButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(CursorEx.IsBusy)
				{
					e.Handled=true;
					return;
				}

				this.viewPanel.EditSelected();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}
		#endregion

		#region editSearchButton_Click, searchBox_MouseDoubleClick, EditSearch

		private void editSearchButton_Click(object sender,RoutedEventArgs e)
		{
			try
			{
				if(CursorEx.IsBusy)
				{
					e.Handled=true;
					return;
				}

				this.EditSearch();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void searchBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if(CursorEx.IsBusy)
				{
					e.Handled=true;
					return;
				}

				this.EditSearch();
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void EditSearch()
		{
			FilterWindow form=new FilterWindow();
			FilterParser parser=new FilterParser();
			form.All=false;

			Filter filter;
			// The "all:" prefix, in any case, is stripped and kept in form.All so it can be put back
			// after editing.
			string search=this.searchBox.Text.Trim();
			if(search.ToLower().StartsWith("all:"))
			{
				search=search.Substring(4);
				form.All=true;
			}
			// Parse errors in the current text propagate before the dialog opens. An empty parse
			// result is replaced by a Find filter with a null value so the form has something to
			// edit.
			filter=parser.Parse(search);
			if(filter==null)
			{
				filter=new EqualFilter(FilterField.Find, null);
			}
			form.SetFilter(filter);
			form.IsApply=true;

			bool? open=form.ShowDialog();
			if(open!=null && open.Value==true)
			{
				Filter new_filter=form.GetFilter();
				if(new_filter!=null)
				{
					// The text is rebuilt from the edited filter's ToString, and a lowercase
					// "all:" is put back when form.All is set. For example, "ALL: x" becomes
					// "all:" plus the new filter text. Cancelling leaves the search text and the
					// kanban unchanged.
					this.searchBox.Text=(form.All==true ? "all:" : "")+new_filter.ToString();
				}
				else
				{
					this.searchBox.Text=(form.All==true ? "all:" : "");
				}
				this.ApplyFilter();
			}
		}
		#endregion
	}
}
