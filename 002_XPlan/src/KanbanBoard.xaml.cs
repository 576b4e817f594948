/*
 * Shows work items as a board whose columns are work item states and whose rows come from the
 * current row grouping. Each cell is a KanbanSlice that holds Card controls taken from a shared
 * pool. Refresh rebuilds headers, rows and slices from a WorkItemSliceQuery built on Filter and
 * RowGrouping. SmartRefresh re-reads the same query and patches each slice's card list in place,
 * refilling only the items flagged as touched. Editing actions from menus, drag and drop and
 * double-clicks end by calling SmartRefresh, usually with the ids to reselect. Refresh must run
 * first, because it creates the menus, headers and slices that the other methods look up by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Common;
using XPlan.Entities;
using Framework;
using XPlan.Filters;
using XPlan.Logic;

namespace XPlan
{
  /// <summary>
  /// Signature of ProgressChange, which Refresh and SmartRefresh raise with Running at their start
  /// and with Completed at their end.
  /// </summary>
  public delegate void ProgressEventHandler(KanbanBoard sender, ProgressEventArgs e);

  /// <summary>
  /// Signature of NewFilter, whose arguments carry a filter text such as all:htitle="..." built by
  /// the filter entries of the card menu.
  /// </summary>
  public delegate void NewFilterEventHandler(KanbanBoard sender, NewFilterEventArgs e);

  public partial class KanbanBoard : UserControl
  {
      /// <summary>
      /// Names given to menu entries and to the recurrence separator, so that
      /// Card_ContextMenuOpening can find them among the shared menu's items and show or hide them
      /// for the clicked card.
      /// </summary>
      protected const string AddNewMenuName = "AddNewMenuName";
      protected const string DoneMenuName = "DoneMenuName";
      protected const string SkipMenuName = "SkipMenuName";
      protected const string CopyExternalCodeMenuName = "CopyExternalCodeMenuName";
      protected const string RecurrenceSeparatorName = "RecurrenceSeparatorName";


      #region Public properties

      /// <summary>
      /// Raised synchronously before DoEvents runs, so a status text set by the handler is painted
      /// while the board is still being rebuilt.
      /// </summary>
      public event ProgressEventHandler ProgressChange;

      /// <summary>
      /// Invoked directly by the three filter menu handlers, so a handler has to be attached before
      /// those entries are used; any exception there is shown through Main.Prompt.
      /// </summary>
      public event NewFilterEventHandler NewFilter;

      /// <summary>
      /// The count of currently materialized items.
      /// </summary>
      public int Count
      {
          // Set at the end of Refresh and SmartRefresh to the number of distinct work item ids
          // read from the query. It includes items beyond a slice's visible limit, so it can be
          // larger than the number of cards on screen.
          get { return count; }
      }
      private int count = 0;

      /// <summary>
      /// The current filter. 
      /// </summary>
      public Filter Filter { get; set; }

      /// <summary>
      /// The current grouping of rows.
      /// </summary>
      public ViewGrouping RowGrouping { get; set; }

      /// <summary>
      /// A work item can be always only in one card at a time, so cards are not disposed
      /// on exit, but are made available in a pool only.
      /// </summary>
      Common.ObjectPool<Card> cardPool = new Common.ObjectPool<Card>();

      /// <summary>
      /// True from the moment Card_PreviewMouseMove starts a drag until Card_DragLeave or a
      /// completed Slice_Drop resets it. While it is true, further mouse moves do not start a
      /// second drag.
      /// </summary>
      private bool isDragging = false;
      /// <summary>
      /// Number of row keys read by the last Refresh.
      /// </summary>
      private int rowCount;
      /// <summary>
      /// Number of columns, that is states, built by the last Refresh; it also bounds the column
      /// headers and column definitions kept from the previous run.
      /// </summary>
      private int columnCount;
      /// <summary>
      /// These menus are rebuilt by each Refresh and then attached to cards, slices and headers.
      /// Their handlers find the clicked control through the menu's PlacementTarget.
      /// </summary>
      private ContextMenu itemContextMenu;
      private ContextMenu sliceContextMenu;
      private ContextMenu columnHeaderContextMenu;
      private ContextMenu rowHeaderContextMenu;

      /// <summary>
      /// Slices start with 20 cards without row grouping and 10 with it, and each "load more"
      /// raises the limit by 50 or 20. Example: an ungrouped state holding 75 items shows 20 cards,
      /// then 70, and then all 75 after a second load.
      /// </summary>
      protected const int defaultCardsPerSlice = 20;
      protected const int defaultCardsPerSliceOnSwimlane = 10;
      protected const int cardsPerSliceIncrement = 50;
      protected const int cardsPerSliceIncrementOnSwimlane = 20;
      #endregion


      #region User interface events 

      /// <summary>
      /// Only loads the XAML. Menus, headers and slices exist only after Refresh has run.
      /// </summary>
      public KanbanBoard()
      {
          InitializeComponent();
      }

      /// <summary>
      /// Builds the card menu. It holds Done, Skip and their separator, Edit, a submenu with one
      /// entry per work item type, a Set start submenu, Remove, the two copy actions and three
      /// filter actions. Submenu entries store their argument in Tag, either a type id or a
      /// PostponePeriod, and the click handlers read it back from there.
      /// </summary>
      void InitItemContextMenu()
      {
          itemContextMenu = new ContextMenu();

          MenuItem doneMenuItem = new MenuItem();
          {
              doneMenuItem.Header = "Done";
              // The Name lets Card_ContextMenuOpening show this entry only for an occurrence that
              // can be completed.
              doneMenuItem.Name = DoneMenuName;
              doneMenuItem.Click += Done_Click;
              ResourcesHelper.TrySetMenuItemIcon(doneMenuItem, ResourceImage.Done);
              itemContextMenu.Items.Add(doneMenuItem);
          }

          MenuItem skipMenuItem = new MenuItem();
          {
              skipMenuItem.Header = "Skip";
              skipMenuItem.Name = SkipMenuName;
              skipMenuItem.Click += Skip_Click;
              ResourcesHelper.TrySetMenuItemIcon(skipMenuItem, ResourceImage.Skip);
              itemContextMenu.Items.Add(skipMenuItem);
          }

          {
              // The separator is named so that it can be hidden together with Done and Skip.
              Separator recurrenceSeparator = new Separator();
              recurrenceSeparator.Name = RecurrenceSeparatorName;
              itemContextMenu.Items.Add(recurrenceSeparator);
          }

          //Edit menu
          {
              MenuItem editMenuItem = new MenuItem();
              editMenuItem.Header = "Edit...";
              // InputGestureText only displays the shortcut text; it does not bind any key to this
              // entry.
              editMenuItem.InputGestureText = "Enter";

              editMenuItem.Click += editMenuItem_Click;
              ResourcesHelper.TrySetMenuItemIcon(editMenuItem, ResourceImage.Edit);
              itemContextMenu.Items.Add(editMenuItem);
          }

          //Add new menu
          {
            MenuItem addNewMenuItem = new MenuItem();
            {

                addNewMenuItem.Header = "Add new child";
                ResourcesHelper.TrySetMenuItemIcon(addNewMenuItem, ResourceImage.AddMenu);
                addNewMenuItem.Name = AddNewMenuName;

                itemContextMenu.Items.Add(addNewMenuItem);
            }

            // Types are listed by level, then by name. Each entry's Tag holds the type id that
            // AddNewChild_Click uses as the new item's TypeId, and that Card_ContextMenuOpening
            // uses to hide types of a lower level.
            foreach (var type in Main.Db.WorkItemTypes.OrderBy(to => to.Level).ThenBy(to => to.Name))
            {
                MenuItem childMenuItem = new MenuItem();
                {
                    childMenuItem.Header = type.Name;

                    ResourcesHelper.TrySetMenuItemIcon(childMenuItem, ResourceImage.Add); 

                    childMenuItem.Tag = type.Id;
                    childMenuItem.Click += AddNewChild_Click;

                    addNewMenuItem.Items.Add(childMenuItem);
                }
            }
          }



          //SetStart menu
          {
              MenuItem setStartMenuItem = new MenuItem();
              {
                  setStartMenuItem.Header = "Set start";
                  itemContextMenu.Items.Add(setStartMenuItem);
              }

              MenuItem item;
              item = new MenuItem();
              {
                  item.Header = "No date";

                  ResourcesHelper.TrySetMenuItemIcon(item, ResourceImage.Delete); 

                  // NoDate clears the start date. The other entries set a date relative to today,
                  // computed in SetStartMenuItem_Click.
                  item.Tag = PostponePeriod.NoDate;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              setStartMenuItem.Items.Add(new Separator());

              item = new MenuItem();
              {
                  item.Header = "Today";
                  item.Tag = PostponePeriod.Today;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "Tomorrow";
                  item.Tag = PostponePeriod.Tomorrow;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "Next Monday";
                  item.Tag = PostponePeriod.NextMonday;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "Next month";
                  item.Tag = PostponePeriod.NextMonth;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "Next quarter";
                  item.Tag = PostponePeriod.NextQuarter;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "In 2 days";
                  item.Tag = PostponePeriod.In2Days;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "In 3 days";
                  item.Tag = PostponePeriod.In3Days;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "In 5 days";
                  item.Tag = PostponePeriod.In5Days;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "In 10 days";
                  item.Tag = PostponePeriod.In10Days;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "In 15 days";
                  item.Tag = PostponePeriod.In15Days;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "In 21 days";
                  item.Tag = PostponePeriod.In21Days;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "In 30 days";
                  item.Tag = PostponePeriod.In30Days;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "In 45 days";
                  item.Tag = PostponePeriod.In45Days;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }

              item = new MenuItem();
              {
                  item.Header = "In 60 days";
                  item.Tag = PostponePeriod.In60Days;
                  item.Click += SetStartMenuItem_Click;
                  setStartMenuItem.Items.Add(item);
              }
          }



          //Remove menu
          {
              MenuItem removeMenuItem = new MenuItem();
              removeMenuItem.Header = "Remove";
              // As with Edit, this is display text only.
              removeMenuItem.InputGestureText = "Canc";
              ResourcesHelper.TrySetMenuItemIcon(removeMenuItem, ResourceImage.Remove);

              removeMenuItem.Click += removeMenuItem_Click;

              itemContextMenu.Items.Add(removeMenuItem);
          }

          itemContextMenu.Items.Add(new Separator());


          //Copy code menus
          {
              MenuItem copyCodeMenuItem = new MenuItem();

              copyCodeMenuItem.Header = "Copy code";

              copyCodeMenuItem.Click += copyCodeMenuItem_Click;
              itemContextMenu.Items.Add(copyCodeMenuItem);
          }

          {
              MenuItem copyExternalCodeMenuItem = new MenuItem();
              copyExternalCodeMenuItem.Header = "Copy external code";
              // Named so the entry can be hidden when the item has no external code.
              copyExternalCodeMenuItem.Name = CopyExternalCodeMenuName;

              copyExternalCodeMenuItem.Click += copyExternalCodeMenuItem_Click;
              itemContextMenu.Items.Add(copyExternalCodeMenuItem);
          }

          itemContextMenu.Items.Add(new Separator());


          //Filter menu
          {
              MenuItem filterSelectionMenuItem = new MenuItem();
              filterSelectionMenuItem.Header = "Filter subtree";

              filterSelectionMenuItem.Click += FilterTree_Click;
              itemContextMenu.Items.Add(filterSelectionMenuItem);
          }

          {
              MenuItem filterSelectionMenuItem = new MenuItem();
              filterSelectionMenuItem.Header = "Filter parent item";

              filterSelectionMenuItem.Click += FilterParent_Click;
              itemContextMenu.Items.Add(filterSelectionMenuItem);
          }

          {
              MenuItem filterSelectionMenuItem = new MenuItem();
              filterSelectionMenuItem.Header = "Filter parent subtree";

              filterSelectionMenuItem.Click += FilterParentTree_Click;
              itemContextMenu.Items.Add(filterSelectionMenuItem);
          }



          // With StaysOpen false, the menu closes as soon as focus moves away from it.
          itemContextMenu.StaysOpen = false;
      }

      /// <summary>
      /// Skips the current occurrence of a recurring item. The first SaveChanges stores the skip
      /// before Propagate runs, and the second stores whatever Propagate changed. Setting touched
      /// makes SmartRefresh refill the card even when the card stays in place.
      /// </summary>
      private void Skip_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              Card card = GetSenderCard(sender);

              XWorkItem item = XWorkItem.GetItem(card.WorkItemId);
              // Nothing is saved for an item that is not recurring; the check covers this handler
              // regardless of what the menu shows.
              if (!item.IsRecurrent)
              {
                  Main.Prompt.ShowError("Not a recurring work item.");
                  return;
              }

              item.SkipOccurrence(true);
              Main.Db.SaveChanges();
              item.Propagate();
              Main.Db.SaveChanges();
              item.touched = true;

              SmartRefresh(new int[] { item.Id });
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Completes the current occurrence of a recurring item, saves it, propagates the change,
      /// saves again and refreshes the card, using the same order and touched flag as Skip_Click.
      /// </summary>
      private void Done_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              Card card = GetSenderCard(sender);

              XWorkItem item = XWorkItem.GetItem(card.WorkItemId);
              if (!item.IsRecurrent)
              {
                  Main.Prompt.ShowError("Not a recurring work item.");
                  return;
              }

              // The state is read before and after CompleteOccurrence. The warning below fires
              // only when completing the occurrence moved the item from a state type other than
              // Closed into a Closed one.
              XWorkItemState originalStateItem = XWorkItemState.GetItem(item.StateId);
              item.CompleteOccurrence(true);

              XWorkItemState currentStateItem = XWorkItemState.GetItem(item.StateId);
              Main.Db.SaveChanges();
              item.Propagate();
              Main.Db.SaveChanges();
              item.touched = true;

              // The refresh runs before the warning, so the board already shows the item in its
              // new column while the message is on screen.
              SmartRefresh(new int[] { item.Id });

              if (originalStateItem.Type != WorkItemStateType.Closed &&
                  currentStateItem.Type == WorkItemStateType.Closed)
              {
                  Main.Prompt.ShowWarning("The recurrent work item has been moved to '" + currentStateItem.Name + "' state.\n\nThe recurrence of the finished work item will no more be automatically presented or notified.");
              }
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }


      /// <summary>
      /// Builds the menu for an empty slice area, whose single entry creates an item preset to that
      /// slice's state and row.
      /// </summary>
      void InitSliceContextMenu()
      {
          sliceContextMenu = new ContextMenu();

          MenuItem addNewMenuItem = new MenuItem();
          {

              addNewMenuItem.Header = "Add new...";
              addNewMenuItem.Click += AddNew_Click;
              ResourcesHelper.TrySetMenuItemIcon(addNewMenuItem, ResourceImage.Add);

              sliceContextMenu.Items.Add(addNewMenuItem);
          }
      }

      /// <summary>
      /// Builds the menu for column headers; its entry presets only the state of the new item.
      /// </summary>
      void InitColumnHeaderContextMenu()
      {
          columnHeaderContextMenu = new ContextMenu();

          MenuItem addNewMenuItem = new MenuItem();
          {

              addNewMenuItem.Header = "Add new work item...";
              addNewMenuItem.Click += AddNewFromColumnHeader_Click;
              ResourcesHelper.TrySetMenuItemIcon(addNewMenuItem, ResourceImage.Add);

              columnHeaderContextMenu.Items.Add(addNewMenuItem);
          }
      }

      /// <summary>
      /// Builds the menu for row headers; its entry presets only the row's type or tag.
      /// </summary>
      void InitRowHeaderContextMenu()
      {
          rowHeaderContextMenu = new ContextMenu();

          MenuItem addNewMenuItem = new MenuItem();
          {

              addNewMenuItem.Header = "Add new work item...";
              addNewMenuItem.Click += AddNewFromRowHeader_Click;
              ResourcesHelper.TrySetMenuItemIcon(addNewMenuItem, ResourceImage.Add);

              rowHeaderContextMenu.Items.Add(addNewMenuItem);
          }
      }

      /// <summary>
      /// Opens the new-item form with the clicked card's item as parent, the type from the entry's
      /// Tag and the parent's current state.
      /// </summary>
      private void AddNewChild_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              MenuItem item = (MenuItem)sender;
              Card card = GetSenderCard(sender);

              NewWorkItemParams par = new NewWorkItemParams();
              par.ParentId = card.WorkItemId;
              par.TypeId = (int)item.Tag;

              XWorkItem t = XWorkItem.GetItem(card.WorkItemId);
              par.StateId = t.StateId;

              // Under tag grouping the child also gets the tag of the row the parent card sits in.
              // A null row key becomes 0, which NewWorkItem treats as no tag.
              if ((RowGrouping == ViewGrouping.Tag) && (card.Slice != null))
              {
                  par.TagId = (int?)card.Slice.RowKey ?? 0;
              }

              NewWorkItem(par);
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Finds the card a menu was opened on. An entry inside a submenu has a MenuItem as parent,
      /// so one step up reaches the top-level entry, whose parent is the ContextMenu; that menu's
      /// PlacementTarget is the card. Only one level of submenu is handled, which matches the depth
      /// InitItemContextMenu builds.
      /// </summary>
      private Card GetSenderCard(object menuSender)
      {
          MenuItem menuItem = (MenuItem)menuSender;
          if (menuItem.Parent.GetType() == typeof(MenuItem))
          {
              menuItem = (MenuItem)menuItem.Parent;
          }

          ContextMenu menu = (ContextMenu)menuItem.Parent;
          return (Card)menu.PlacementTarget;
      }

      /// <summary>
      /// Same walk as GetSenderCard, but the placement target is a slice.
      /// </summary>
      private KanbanSlice GetSenderColumn(object menuSender)
      {
          MenuItem menuItem = (MenuItem)menuSender;
          if (menuItem.Parent.GetType() == typeof(MenuItem))
          {
              menuItem = (MenuItem)menuItem.Parent;
          }

          ContextMenu menu = (ContextMenu)menuItem.Parent;
          return (KanbanSlice)menu.PlacementTarget;
      }

      /// <summary>
      /// Same walk, returning the column header the menu was opened on.
      /// </summary>
      private KanbanColumnHeader GetSenderColumnHeader(object menuSender)
      {
          MenuItem menuItem = (MenuItem)menuSender;
          if (menuItem.Parent.GetType() == typeof(MenuItem))
          {
              menuItem = (MenuItem)menuItem.Parent;
          }

          ContextMenu menu = (ContextMenu)menuItem.Parent;
          return (KanbanColumnHeader)menu.PlacementTarget;
      }

      /// <summary>
      /// Same walk, returning the row header the menu was opened on.
      /// </summary>
      private KanbanRowHeader GetSenderRowHeader(object menuSender)
      {
          MenuItem menuItem = (MenuItem)menuSender;
          if (menuItem.Parent.GetType() == typeof(MenuItem))
          {
              menuItem = (MenuItem)menuItem.Parent;
          }

          ContextMenu menu = (ContextMenu)menuItem.Parent;
          return (KanbanRowHeader)menu.PlacementTarget;
      }

      /// <summary>
      /// Creates an item preset to the state of the slice's column and, depending on the grouping,
      /// to the type or tag of its row.
      /// </summary>
      private void AddNew_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              MenuItem item = (MenuItem)sender;
              KanbanSlice slice = GetSenderColumn(sender);

              NewWorkItemParams par = new NewWorkItemParams();
              if ((RowGrouping == ViewGrouping.Type) && (slice != null))
              {
                  // Under type grouping the row key is a type id, cast directly.
                  par.TypeId = (int)slice.RowKey; 
              }

              if ((RowGrouping == ViewGrouping.Tag) && (slice != null))
              {
                  par.TagId = (int?)slice.RowKey ?? 0;
              }

              // The column key is the state id the column was built from in Refresh.
              par.StateId = (int)slice.ColumnKey;

              NewWorkItem(par);
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// A column header presets only the state, taken from the header's Key.
      /// </summary>
      private void AddNewFromColumnHeader_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              MenuItem item = (MenuItem)sender;
              KanbanColumnHeader header = GetSenderColumnHeader(sender);

              NewWorkItemParams par = new NewWorkItemParams();
              par.StateId = (int)header.Key;

              NewWorkItem(par);
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// A row header presets the row's type or tag but no state.
      /// </summary>
      private void AddNewFromRowHeader_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              MenuItem item = (MenuItem)sender;
              KanbanRowHeader header = GetSenderRowHeader(sender);

              NewWorkItemParams par = new NewWorkItemParams();
              if ((RowGrouping == ViewGrouping.Type) && (header != null))
              {
                  par.TypeId = (int)header.Key;
              }

              if ((RowGrouping == ViewGrouping.Tag) && (header != null))
              {
                  par.TagId = (int?)header.Key ?? 0;
              }

              NewWorkItem(par);
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Setting Handled cancels the menu while a refresh holds the busy state. If CheckWrite
      /// throws, the menu is also cancelled and the error is shown.
      /// </summary>
      private void Slice_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
          try
          {
              if (CursorEx.IsBusy)
              {
                  e.Handled = true;
                  return;
              }

              Main.License.CheckWrite();
          }
          catch (Exception ex)
          {
              e.Handled = true;
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Same rule as for slices: busy or no write access means no menu.
      /// </summary>
      private void ColumnHeader_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
          try
          {
              if (CursorEx.IsBusy)
              {
                  e.Handled = true;
                  return;
              }

              Main.License.CheckWrite();
          }
          catch (Exception ex)
          {
              e.Handled = true;
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Same rule for row headers.
      /// </summary>
      private void RowHeader_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
          try
          {
              if (CursorEx.IsBusy)
              {
                  e.Handled = true;
                  return;
              }

              Main.License.CheckWrite();
          }
          catch (Exception ex)
          {
              e.Handled = true;
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Requests a filter on the card's title with the htitle key. Example: a card titled Release
      /// gives all:htitle="Release". The title is inserted as it is.
      /// </summary>
      private void FilterTree_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              Card card = GetSenderCard(sender);
              XWorkItem item = Main.Db.WorkItems.Find(card.WorkItemId);

              this.NewFilter(this, new NewFilterEventArgs(@"all:htitle=""" + item.Title + @""""));

          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      private void FilterParent_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              Card card = GetSenderCard(sender);
              XWorkItem item = Main.Db.WorkItems.Find(card.WorkItemId);
              // With no parents, a warning is shown and no filter is requested.
              string[] parent = item.GetParentNames();
              string strParent = "";
              if(parent.Count() > 0)
              {
                foreach(var s in parent)
                  {
                     // The leading " OR " (4 characters) is stripped afterwards. Example: parents
                     // Alpha and Beta give all:title="Alpha" OR title="Beta".
                     strParent += " OR title=\"" + s + "\"";
                  }
                  if (strParent.Length > 4)
                  {
                     strParent = strParent.Remove(0, 4);
                  }
                  this.NewFilter(this, new NewFilterEventArgs(@"all:" + strParent));

              }
              else
              {
                  Main.Prompt.ShowWarning("No parents.");
              }

          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Works like FilterParent_Click but uses the htitle key. Example: parents Alpha and Beta
      /// give all:htitle="Alpha" OR htitle="Beta".
      /// </summary>
      private void FilterParentTree_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              Card card = GetSenderCard(sender);
              XWorkItem item = Main.Db.WorkItems.Find(card.WorkItemId);
              string[] parent = item.GetParentNames();
              string strParent = "";
              if (parent.Count() > 0)
              {
                  foreach (var s in parent)
                  {
                      strParent += " OR htitle=\"" + s + "\"";
                  }
                  if (strParent.Length > 4)
                  {
                      strParent = strParent.Remove(0, 4);
                  }
                  this.NewFilter(this, new NewFilterEventArgs(@"all:" + strParent));

              }
              else
              {
                  Main.Prompt.ShowWarning("No parents.");
              }

          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }


      /// <summary>
      /// Checks write access before opening the edit form for the card's item.
      /// </summary>
      private void editMenuItem_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              Main.License.CheckWrite();

              Card card = GetSenderCard(sender);

              Edit(card.WorkItemId);
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Copies the card's code as shown on the card, not a fresh read from the database.
      /// </summary>
      private void copyCodeMenuItem_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              Card card = GetSenderCard(sender);


              System.Windows.Clipboard.SetText(card.Code);
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      private void copyExternalCodeMenuItem_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              Card card = GetSenderCard(sender);

              // A missing external code is replaced by empty text, because Clipboard.SetText
              // rejects null.
              System.Windows.Clipboard.SetText(card.ExternalCode ?? "");
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Sets the start date of the card's item from the PostponePeriod in the clicked entry's Tag.
      /// Example: In 5 days clicked on the 10th of a month sets the 15th at midnight, since
      /// DateTime.Today carries no time part.
      /// </summary>
      private void SetStartMenuItem_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              Main.License.CheckWrite();

              Card card = GetSenderCard(sender);

              MenuItem item = (MenuItem)sender;
              PostponePeriod period = (PostponePeriod)item.Tag;
              if (item.Tag == null)
              {
                  return;
              }

              WorkItemEditForm dialog = new WorkItemEditForm();
              XWorkItem t = Main.Db.WorkItems.Find(card.WorkItemId);

              switch (period)
              {
                  case PostponePeriod.NoDate:
                      t.StartDate = null;
                      break;
                  case PostponePeriod.Today:
                      t.StartDate = DateTime.Today;
                      break;
                  case PostponePeriod.Tomorrow:
                      t.StartDate = DateTime.Today.AddDays(1);
                      break;
                  case PostponePeriod.NextMonday:
                      t.StartDate = DateTime.Today.AddDays(Common.Common.DaysTo(DayOfWeek.Monday));
                      break;
                  case PostponePeriod.NextMonth:
                      // DaysTo(1) is used here to reach the first day of the following month.
                      t.StartDate = DateTime.Today.AddDays(Common.Common.DaysTo(1));
                      break;
                  case PostponePeriod.NextQuarter:
                      t.StartDate = Common.Common.FirstDayOfNextQuarter();
                      break;
                  case PostponePeriod.In2Days:
                      t.StartDate = DateTime.Today.AddDays(2);
                      break;
                  case PostponePeriod.In3Days:
                      t.StartDate = DateTime.Today.AddDays(3);
                      break;
                  case PostponePeriod.In5Days:
                      t.StartDate = DateTime.Today.AddDays(5);
                      break;
                  case PostponePeriod.In10Days:
                      t.StartDate = DateTime.Today.AddDays(10);
                      break;
                  case PostponePeriod.In15Days:
                      t.StartDate = DateTime.Today.AddDays(15);
                      break;
                  case PostponePeriod.In21Days:
                      t.StartDate = DateTime.Today.AddDays(21);
                      break;
                  case PostponePeriod.In30Days:
                      t.StartDate = DateTime.Today.AddDays(30);
                      break;
                  case PostponePeriod.In45Days:
                      t.StartDate = DateTime.Today.AddDays(45);
                      break;
                  case PostponePeriod.In60Days:
                      t.StartDate = DateTime.Today.AddDays(60);
                      break;
              }

              // The new date is saved before UpdateParentDatesOnChildren runs, and the changes
              // made by that call are saved afterwards. Setting touched makes SmartRefresh refill
              // the card with the new date.
              Main.Db.SaveChanges();
              t.UpdateParentDatesOnChildren();
              Main.Db.SaveChanges();

              t.touched = true;

              // The current selection is passed on, so the same cards are selected again after the
              // refresh, wherever they end up.
              SmartRefresh(GetSelection());
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Removes the item the menu was opened on after the same checks as the public Remove.
      /// </summary>
      private void removeMenuItem_Click(object sender, RoutedEventArgs e)
      {
          try
          {
              Main.License.CheckWrite();

              Card card = GetSenderCard(sender);
              Remove(card.WorkItemId);
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Removes one item after the user confirms. An item that still has children is refused with
      /// a warning, so a parent can only be removed after all its children. Cancelling the
      /// confirmation changes nothing.
      /// </summary>
      private void Remove(int workItemId)
      {
          Main.License.CheckWrite();

          XWorkItem t = XWorkItem.GetItem(workItemId);
          if (XWorkItem.GetChildCount(workItemId) > 0)
          {
              Main.Prompt.ShowWarning("The work item cannot be removed because of " +
                  t.ChildLinks.Count.ToString() + " child work items.");
              return;
          }

          if (Main.Prompt.AskConfirmation("Do you want to remove the following work item?\r\n\r\n" +
              t.Code + ": " + t.Title))
          {
              XWorkItem.Remove(workItemId);
              SmartRefresh(GetSelection());
          }
      }

      /// <summary>
      /// Prepares the card menu for the clicked card. It selects only that card, checks write
      /// access, then shows or hides entries by their Name according to the item. The menu instance
      /// is shared among cards, so every entry's visibility is set explicitly in both directions
      /// rather than only hidden. Any exception cancels the menu.
      /// </summary>
      private void Card_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
          try
          {
              if (CursorEx.IsBusy)
              {
                  e.Handled = true; 
                  return;
              }

              Card card = (Card)sender;
              SelectOnly(card.WorkItemId);

              Main.License.CheckWrite();

              card.ContextMenu.UpdateLayout();

              XWorkItem t = Main.Db.WorkItems.Find(card.WorkItemId);
              // If the item no longer exists, the menu opens with the visibility left by the
              // previous card.
              if (t == null)
              {
                  return;
              }

              foreach (object item in card.ContextMenu.Items)
              {
                  if (item is MenuItem)
                  {
                      MenuItem menuItem = (MenuItem)item;

                      // Done is shown only for an occurrence that can be completed.
                      if (menuItem.Name == DoneMenuName)
                      {
                          if (!t.IsDoableOccurrence)
                          {
                              menuItem.Visibility = Visibility.Collapsed;
                          }
                          else
                          {
                              menuItem.Visibility = Visibility.Visible;
                          }
                      }
                      else if (menuItem.Name == SkipMenuName)
                      {
                          // Skip works also with unlimited recurrences as long as
                          // the occurrence count is tracked.
                          if (!t.IsDoableOccurrence ||
                              (!t.TotalOccurrences.HasValue && StoreSettings.OccurrenceCountTracking == OccurrenceCountTrackingMode.OnTotalOccurrences))
                          {
                              menuItem.Visibility = Visibility.Collapsed;
                          }
                          else
                          {
                              menuItem.Visibility = Visibility.Visible;
                          }
                      }
                      else if (menuItem.Name == AddNewMenuName)
                      {
                          // Enable menu items only for lower levels. Normally, they are grayed out
                          // and cannot be clicked, but this is not exact, as sub-parents can move 
                          // in levels moving the item to a item still on the same level...
                          foreach (MenuItem child in menuItem.Items)
                          {
                              // Example: for an item whose type has level 2, types of level 1 are
                              // hidden, while types of level 2 or 3 are shown. A type that has
                              // been deleted meanwhile is also hidden.
                              XWorkItemType t1 = Main.Db.WorkItemTypes.Find((int)child.Tag);
                              if ((t1 == null) || (t1.Level < t.Type.Level))
                              {
                                  child.Visibility = Visibility.Collapsed;
                              }
                              else
                              {
                                  child.Visibility = Visibility.Visible;
                              }
                          }
                      }
                      else if (menuItem.Name == CopyExternalCodeMenuName)
                      {
                          // Copy external code is hidden when there is nothing to copy.
                          if (String.IsNullOrEmpty(t.ExternalCode))
                          {
                              menuItem.Visibility = Visibility.Collapsed;
                          }
                          else
                          {
                              menuItem.Visibility = Visibility.Visible;
                          }
                      }
                  }
                  else if (item is Separator)
                  {
                      // Hacky way to hide recurrence separator
                      Separator separator = (Separator)item;

                      if (separator.Name == RecurrenceSeparatorName)
                      {
                          // The separator follows Done's visibility rule, so no empty divider is
                          // left when both entries are hidden.
                          if (!t.IsDoableOccurrence)
                          {
                              separator.Visibility = Visibility.Collapsed;
                          }
                          else
                          {
                              separator.Visibility = Visibility.Visible;
                          }
                      }
                  }
              }
          }
          catch (Exception ex)
          {
              e.Handled = true;
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Moves the dragged item to the state of the slice it is dropped on. The data comes from
      /// FormatDragDropData, and drops into another row are ignored, so a drag can change the state
      /// but never the row's type or tag.
      /// </summary>
      private void Slice_Drop(object sender, DragEventArgs e)
      {
          try
          {
              if (CursorEx.IsBusy)
              {
                  e.Handled = true;
                  return;
              }

              if (sender == null)
              {
                  return;
              }

              KanbanSlice slice = sender as KanbanSlice;
              if (slice == null)
              {
                  return;
              }

              int workItemId;
              int rowIndex;
              ParseDragDropData((string)e.Data.GetData(DataFormats.StringFormat), out workItemId, out rowIndex);

              // The row check mirrors the one in Slice_DragOver, which already shows a refused
              // cursor over other rows.
              if (slice.RowIndex != rowIndex)
              {
                  return;
              }

              XWorkItem t = Main.Db.WorkItems.Find(workItemId);
              if (t == null)
              {
                  return;
              }

              Main.License.CheckWrite();

              // The state is changed first. For a recurring item, the old and new state types then
              // decide whether completing the occurrence is offered.
              int originalState = t.StateId;
              int newState = (int)slice.ColumnKey;
              t.StateId = newState;

              if (t.IsRecurrent)
              {
                  // Example: dragging a recurring item from an Open state to a Closed one asks
                  // whether to complete the occurrence and then always warns. Dragging it from a
                  // non-Open state back to an Open one asks only when IsDoableOccurrence is true
                  // and shows no warning.
                  XWorkItemState originalStateItem = XWorkItemState.GetItem(originalState);
                  XWorkItemState currentStateItem = XWorkItemState.GetItem(newState);

                  // Ask to complete item if moving from open/removed to closed
                  if (originalStateItem.Type != WorkItemStateType.Closed &&
                      currentStateItem.Type == WorkItemStateType.Closed)
                  {
                      if (t.IsDoableOccurrence && Main.Prompt.AskConfirmation("Should the single work item occurrence be considered completed and advanced to the next appropriate date?"))
                      {
                          t.CompleteOccurrence(false);
                      }

                      Main.Prompt.ShowWarning("The recurrence of the closed work item will no more be automatically presented or notified.");
                  }
                  else if (originalStateItem.Type != WorkItemStateType.Open &&
                            currentStateItem.Type == WorkItemStateType.Open &&
                            t.IsDoableOccurrence)
                  {
                      if (Main.Prompt.AskConfirmation("Should the single work item occurrence be considered completed and advanced to the next appropriate date?"))
                      {
                          t.CompleteOccurrence(false);
                      }
                  }

              }

              // Save, propagate, save, then mark the item touched, so the moved card is refilled
              // when SmartRefresh recreates it in its new slice.
              Main.Db.SaveChanges();
              t.Propagate();
              Main.Db.SaveChanges();
              t.touched = true;

              // The refresh gets no ids; the moved item is selected afterwards instead, once its
              // card exists in the new column.
              SmartRefresh();
              SelectOnly(t.Id);

              isDragging = false;
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Leaving a card while dragging clears the flag, so a later mouse move can start a new drag.
      /// </summary>
      private void Card_DragLeave(object sender, DragEventArgs e)
      {
          isDragging = false;
      }

      /// <summary>
      /// Starts a drag once the left button is held and the pointer has moved farther than the
      /// system minimum drag distance from dragStartPoint. Both points are measured relative to the
      /// window, because GetPosition is called with null. Example: with a minimum of 4 pixels, a
      /// move of 3 pixels does nothing and a move of 5 pixels starts the drag.
      /// </summary>
      private void Card_PreviewMouseMove(object sender, MouseEventArgs e)
      {
          if (CursorEx.IsBusy)
          {
              e.Handled = true;  
              return;
          }


          if (sender == null)
          {
              return;
          }

          if (isDragging)
          {
              return;
          }

          Card ctrl = (Card)sender;

          Point p = e.GetPosition(null);
          Vector d = dragStartPoint - p;
          if (e.LeftButton == MouseButtonState.Pressed)
          {
              if (Math.Abs(d.X) > SystemParameters.MinimumHorizontalDragDistance ||
                  Math.Abs(d.Y) > SystemParameters.MinimumVerticalDragDistance)
              {
                  isDragging = true;

                  SelectOnly(ctrl.WorkItemId);

                  // The payload is text of the form "id,row", for example "42,3", so only a slice
                  // in row 3 accepts it. DoDragDrop returns only when the drag ends.
                  DataObject data = new DataObject(DataFormats.StringFormat, FormatDragDropData(ctrl.WorkItemId, ctrl.Slice.RowIndex));
                  DragDrop.DoDragDrop(ctrl, data, DragDropEffects.Move);
              }
          }
      }

      /// <summary>
      /// Counterpart of ParseDragDropData; the two must agree on the comma-separated order of id
      /// then row.
      /// </summary>
      protected string FormatDragDropData(int workItemId, int rowIndex)
      {
          return workItemId.ToString() + "," + rowIndex.ToString();
      }

      /// <summary>
      /// Reverses FormatDragDropData. Anything other than exactly two integer fields, such as "42"
      /// or "a,b", throws ArgumentOutOfRangeException, which Slice_DragOver catches to refuse the
      /// drag.
      /// </summary>
      protected void ParseDragDropData(string data, out int workItemId, out int rowIndex)
      {
          string[] strData = data.Split(new char[] { ',' });
          if (strData.Length != 2)
          {
              throw new ArgumentOutOfRangeException("Invalid drag&drop data.");
          }

          if (!Int32.TryParse(strData[0], out workItemId))
          {
              throw new ArgumentOutOfRangeException("Invalid drag&drop data.");
          }

          if (!Int32.TryParse(strData[1], out rowIndex))
          {
              throw new ArgumentOutOfRangeException("Invalid drag&drop data.");
          }
      }

      /// <summary>
      /// Decides the cursor effect while a drag passes over a slice. Move is allowed only when the
      /// data parses, the item exists, the slice is in the item's own row, the target state differs
      /// from the current one and exists, and, for a target of Open type,
      /// DatabaseLogic.CanWorkItemGoOpenState allows it. Every other path falls through to None.
      /// </summary>
      private void Slice_DragOver(object sender, DragEventArgs e)
      {
          try
          {
              if (!CursorEx.IsBusy)
              {
                  KanbanSlice slice = sender as KanbanSlice;
                  if (slice != null)
                  {
                      int newState = (int)slice.ColumnKey;
                      if (e.Data.GetDataPresent(DataFormats.StringFormat))
                      {
                          int workItemId;
                          int rowIndex;
                          ParseDragDropData((string)e.Data.GetData(DataFormats.StringFormat), out workItemId, out rowIndex);

                          XWorkItem t = Main.Db.WorkItems.Find(workItemId);
                          if (t != null)
                          {
                              if ((slice.RowIndex == rowIndex) &&
                                  (t.StateId != newState))
                              {
                                  // The state is looked up on each drag-over event, so states
                                  // removed since the last Refresh are refused.
                                  XWorkItemState s = Main.Db.WorkItemStates.Find(newState);

                                  if (s != null && (s.TypeId != (int)WorkItemStateType.Open ||
                                                    DatabaseLogic.CanWorkItemGoOpenState(t.IsRecurrent, t.StartDate)))
                                  {
                                      e.Effects = DragDropEffects.Move;
                                      e.Handled = true;
                                      return;
                                  }
                              }
                          }
                      }
                  }
              }

              e.Effects = DragDropEffects.None;
              e.Handled = true;
          }
          catch (ArgumentOutOfRangeException)
          {
              // Text that is no board drag data is only refused.
              e.Effects = DragDropEffects.None;
              e.Handled = true;
          }
          catch (Exception ex)
          {
              e.Effects = DragDropEffects.None;
              e.Handled = true;
              Main.Prompt.ShowError(ex);
          }
      }
      #endregion User interface events


      #region Performing operations
      /// <summary>
      /// Updates the existing slices in place instead of rebuilding them. For each slice it reads
      /// the items again, sorts them the same way Refresh does, and walks them alongside the
      /// slice's visible cards. It keeps matching cards, drops a card when the next one matches,
      /// and otherwise inserts a new card. Headers, widths and row heights are recomputed only for
      /// slices that changed, and the selection is restored at the end.
      /// </summary>
      protected void SmartRefresh(int[] selection = null)
      {
          try
          {
              CursorEx.RequestBusy();

              bool isDone;
              Card x;

              // Collects distinct ids across all slices, so the value stored in count counts each
              // item once.
              SortedSet<int> uniqueIds = new SortedSet<int>(); 
              Main.Log.Log(LogType.Info, 103, LogLevel.Full, "Begin of KanbanBoard.SmartRefresh.");

              // The priority thresholds are read again on every refresh, so changed settings take
              // effect, with the defaults used when a setting is unset.
              Card.CriticalPriority = StoreSettings.CriticalPriority ?? StoreSettings.DefaultCriticalPriority;
              Card.WarningPriority = StoreSettings.WarningPriority ?? StoreSettings.DefaultWarningPriority;

              if (ProgressChange != null)
              {
                  ProgressChange(this, new ProgressEventArgs(ProgressState.Running, "Refreshing..."));
              }
              // DoEvents lets the Running message paint before the loop ties up the dispatcher.
              DoEvents();

              //Gather data
              WorkItemSliceQuery q = new WorkItemSliceQuery(Filter, RowGrouping);
              q.Init();
              FieldCache fc = new FieldCache();

              #region Main loop
              foreach (KanbanSlice slice in sliceGrid.Children)
              {
                  bool isChanged = false;
                  int sliceIndex = 0;
                  // The query is indexed by the slice's row and column indexes, which must still
                  // match those the slices were created with in Refresh.
                  List<XWorkItem> items = q.ReadItems(slice.RowIndex, slice.ColumnIndex);
                  AddUniqueIdsTo(uniqueIds, items);
                  SortSliceItems(items);

                  foreach (XWorkItem t in items)
                  {
                      isDone = false;
                      // Example: a slice shows cards A, B, C and the new items are A, C, D. A
                      // matches at index 0. At index 1, C differs from B but matches the next
                      // card, so B is removed and C then matches. At index 2, no card is left, so
                      // D is appended while the slice is below MaxVisibleItems.
                      while (!isDone)
                      {
                          if (slice.VisibleCount > sliceIndex)
                          {
                              x = slice.GetItem(sliceIndex);
                              if (x.WorkItemId == t.Id)
                              {
                                  // Only touched items are refilled, so changes to an unmarked
                                  // item that keeps its place are not shown until the next
                                  // Refresh.
                                  if (t.touched)
                                  {
                                      FillCard(t, x);
                                      x.Update();
                                  }
                                  isDone = true;
                              }
                              else if (slice.VisibleCount > sliceIndex + 1 &&
                                  slice.GetItem(sliceIndex + 1).WorkItemId == t.Id)
                              {
                                  // A card is dropped only when the very next card matches. Any
                                  // other mismatch inserts a card for the item instead, pushing
                                  // the unmatched old card down to be matched later or trimmed
                                  // below.
                                  slice.RemoveAt(sliceIndex);
                                  isChanged = true;
                              }
                              else
                              {
                                  x = ToCard(t);
                                  x.Slice = slice;
                                  slice.Insert(sliceIndex, x);
                                  x.Update();

                                  isDone = true;
                                  isChanged = true;
                              }
                          }
                          else if (sliceIndex < slice.MaxVisibleItems)
                          {
                              // Past the end of the visible cards, new cards are appended only
                              // while the slice is below MaxVisibleItems.
                              x = ToCard(t);
                              x.Slice = slice;
                              slice.Add(x);
                              x.Update();

                              isChanged = true;
                              isDone = true;
                          }
                          else
                          {
                              // Items beyond the limit get no card; they are only counted through
                              // sliceIndex.
                              isDone = true;
                          }
                      }

                      // At the end of the loop, sliceIndex equals the number of items read for
                      // this slice, whether they are shown or not.
                      sliceIndex++;
                  }

                  // Removes cards left over after the last item, that is, items that have left
                  // this slice.
                  while (slice.VisibleCount > sliceIndex)
                  {
                      slice.RemoveAt(sliceIndex);
                      isChanged = true;
                  }

                  // Inserts can push the slice over its limit, so cards are trimmed from the end.
                  // Example: a slice at its limit of 20 that gets a new item at the top holds 21
                  // cards, and the last one is removed.
                  while (slice.VisibleCount > slice.MaxVisibleItems ||
                      slice.VisibleCount > sliceIndex)
                  {
                      isChanged = true;
                      slice.RemoveAt(slice.VisibleCount - 1);
                  }

                  if (isChanged)
                  {
                      // Hidden items are the items read minus the cards shown. Example: 25 items
                      // with 20 cards leave 5 hidden.
                      slice.InvisibleCount = sliceIndex - slice.VisibleCount;
                      GetColumnHeader(slice.ColumnIndex).Count = GetColumnCount(slice.ColumnIndex);
                      SetColumnWidth(slice.ColumnIndex, false);
                      RefreshRowLayout(slice.RowIndex);
                  }
              }

              // Touched marks are cleared only after every slice has been walked, so all slices
              // see the same flags during the loop.
              Main.Db.ResetTouched();

              #endregion Main Loop

              
              count = uniqueIds.Count;
              // A final pass over all rows follows the per-row updates made for changed slices.
              RefreshRowLayout();
              SelectOnly(selection);
              DoEvents();

              if (ProgressChange != null)
              {
                  ProgressChange(this, new ProgressEventArgs(ProgressState.Completed, ""));
              }
              DoEvents();

              Main.Log.Log(LogType.Info, 105, LogLevel.Full, "End of KanbanBoard.SmartRefresh.");
          }
          finally
          {
              CursorEx.ReleaseBusy();
          }
      }



      /// <summary>
      /// Columns holding cards get 276 pixels, and empty ones shrink to 64. The layout is touched
      /// only when the width changes or when Refresh forces it. Slices get one pixel less than the
      /// header, which leaves room for the right margin of 1 set in CreateSlice.
      /// </summary>
      private void SetColumnWidth(int index, bool force)
      {
          double w = GetColumnHeader(index).Width;
          double nw = GetColumnHeader(index).Count > 0 ? 276 : 64;
          if (force || w != nw)
          {
              GetColumnHeader(index).Width = nw;
              sliceGrid.ColumnDefinitions[index].Width = new GridLength(GetColumnHeader(index).Width, GridUnitType.Pixel);
              foreach (KanbanSlice slice in GetColumnSlices(index))
              {
                  slice.Width = GetColumnHeader(index).Width - 1;
              }
          }
      }

      // Ancient magic to implement progress bar... I mean... "DoEvents()"  
      private void DoEvents(System.Windows.Threading.Dispatcher d)
      {
          DispatcherFrame frame = new DispatcherFrame();
          d.BeginInvoke(DispatcherPriority.ApplicationIdle, new DispatcherOperationCallback(ExitFrame), frame);
          System.Windows.Threading.Dispatcher.PushFrame(frame);
      }

      /// <summary>
      /// Runs the dispatcher in a nested frame until a ContextIdle callback ends it, so queued work
      /// of higher priority, such as layout, rendering and input, is processed first. Input handled
      /// in that frame reaches the board's handlers, and their CursorEx.IsBusy checks refuse it
      /// while the busy state is held.
      /// </summary>
      private void DoEvents()
      {
          System.Windows.Threading.DispatcherFrame f = new System.Windows.Threading.DispatcherFrame();
          System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Windows.Threading.DispatcherOperationCallback(ExitFrame), f);
          System.Windows.Threading.Dispatcher.PushFrame(f);
      }

      /// <summary>
      /// Setting Continue to false makes the pending PushFrame call return.
      /// </summary>
      public object ExitFrame(object f)
      {
          ((System.Windows.Threading.DispatcherFrame)f).Continue = false;

          return null;
      }

      /// <summary>
      /// Rebuilds the board from scratch. It recreates the four menus, updates column headers in
      /// place, rebuilds row headers and every slice from a fresh query, sizes columns and rows,
      /// and restores the given selection. It must run before SmartRefresh and before any handler
      /// that looks up headers or slices by index. The busy state is held for the whole run and
      /// released in finally, even when an error occurs.
      /// </summary>
      public void Refresh(int[] selection = null)
      {
          try
          {
              CursorEx.RequestBusy();

              SortedSet<int> uniqueIds = new SortedSet<int>();

              this.Focus();

              Main.Log.Log(LogType.Info, 0, LogLevel.Full, "Begin of KanbanBoard.Refresh.");

              System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();

              Card.CriticalPriority = StoreSettings.CriticalPriority ?? StoreSettings.DefaultCriticalPriority;
              Card.WarningPriority = StoreSettings.WarningPriority ?? StoreSettings.DefaultWarningPriority;

              if (ProgressChange != null)
              {
                  ProgressChange(this, new ProgressEventArgs(ProgressState.Running, "Refreshing..."));
              }
              DoEvents();

              // The menus are created first, so the headers, slices and new cards built below can
              // receive them.
              InitItemContextMenu();
              InitSliceContextMenu();
              InitColumnHeaderContextMenu();
              InitRowHeaderContextMenu();

              watch.Start();

              // The half opacity is painted by DoEvents and stays in place until the rebuild is
              // done.
              generalPanel.Opacity = 0.5;
              DoEvents();


              //Gather data
              WorkItemSliceQuery q = new WorkItemSliceQuery(Filter, RowGrouping);
              q.Init();
              

              #region Columns            
              columnLabel.Content = "State";
              generalPanel.RowDefinitions[0].Height = new System.Windows.GridLength(0, GridUnitType.Auto);
              columnCount = 0;
              var columnKeys = q.GetColumnKeys();
              foreach (int id in columnKeys)
              {
                  XWorkItemState state = XWorkItemState.GetItem(id);

                  KanbanColumnHeader columnHeader;
                  // A header at the same position is reused only if it really is a
                  // KanbanColumnHeader. The filler StackPanel appended at the end of the previous
                  // Refresh fails that test, so a new header goes in front of it and the filler is
                  // removed below along with the other surplus children.
                  if (columnHeaderPanel.Children.Count > columnCount &&
                      columnHeaderPanel.Children[columnCount] is KanbanColumnHeader)
                  {
                      columnHeader = (KanbanColumnHeader)columnHeaderPanel.Children[columnCount];
                      columnHeader.Label = state.Name;
                      columnHeader.Key = state.Id;
                      columnHeader.Background = state.RgbBrush;
                  }
                  else
                  {
                      columnHeader = new KanbanColumnHeader(state.Id, state.Name, state.RgbBrush);
                      columnHeader.ContextMenu = columnHeaderContextMenu;
                      columnHeader.ContextMenuOpening += ColumnHeader_ContextMenuOpening;

                      columnHeaderPanel.Children.Insert(columnCount, columnHeader);
                      ColumnDefinition columnDefinition = new ColumnDefinition();
                      // A column definition is added only together with a new header, so the
                      // number of definitions follows the number of headers; surplus definitions
                      // are trimmed below.
                      sliceGrid.ColumnDefinitions.Add(columnDefinition);
                  }

                  columnCount++;
              }
              while (columnHeaderPanel.Children.Count > columnCount)
              {
                  columnHeaderPanel.Children.RemoveAt(columnCount);
              }
              while (sliceGrid.ColumnDefinitions.Count > columnCount)
              {
                  sliceGrid.ColumnDefinitions.RemoveAt(columnCount);
              }

              #endregion Columns

              #region Rows
              // Row headers and row definitions are always rebuilt, unlike the columns.
              rowHeaderPanel.Children.Clear();
              sliceGrid.RowDefinitions.Clear();
              // The label shows the grouping's enum name.
              rowLabel.Content = RowGrouping;

              // A width of zero pixels hides the row header column when there is no grouping; Auto
              // fits the headers otherwise.
              generalPanel.ColumnDefinitions[0].Width = new GridLength(0.0, (RowGrouping == ViewGrouping.None) ? GridUnitType.Pixel : GridUnitType.Auto);

              var rowKeys = q.GetRowKeys();
              var rowNames = q.GetRowNames();
              rowCount = rowKeys.Count();
              for (int i = 0; i < rowKeys.Count(); i++)
              {
                  AddNewRowHeader(i, rowKeys[i], rowNames[i]);
              }
              #endregion Rows 

              #region Main loop
              // All slices are replaced, so cards of the old slices are no longer shown. Scrolling
              // returns to the top-left corner.
              sliceGrid.Children.Clear();
              scrollPanel.ScrollToHorizontalOffset(0);
              scrollPanel.ScrollToVerticalOffset(0);
              
              // Columns are filled one at a time, so each header's count and width can be set once
              // all the slices of that column exist.
              for (int i = 0; i < columnCount; i++)
              {
                  #region Rows
                  for (int j = 0; j < rowKeys.Count(); j++)
                  {
                      //Populate slice
                      List<XWorkItem> items = q.ReadItems(j, i);
                      SortSliceItems(items);

                      AddUniqueIdsTo(uniqueIds, items);
                      CreateSlice(j, i, rowKeys[j], columnKeys[i], items);
                  }

                  GetColumnHeader(i).Count = GetColumnCount(i);
                  SetColumnWidth(i, true);

                  #endregion Rows Loop
              }
              count = uniqueIds.Count;
              RefreshRowLayout();
              #endregion Main Loop

              #region New header panels
              // Each header strip is padded past its last header by a 2000-pixel panel painted in
              // the background of its scroll panel.
              StackPanel rowStackPanel = new StackPanel();
              rowStackPanel.Width = rowHeaderPanel.Width;
              rowStackPanel.Height = 2000;
              rowStackPanel.Background = rowScrollPanel.Background;
              rowHeaderPanel.Children.Add(rowStackPanel);

              StackPanel columnStackPanel = new StackPanel();
              columnStackPanel.Height = columnHeaderPanel.Height;
              columnStackPanel.Width = 2000;
              columnStackPanel.Background = columnScrollPanel.Background;
              columnHeaderPanel.Children.Add(columnStackPanel);
              #endregion New header panels


              SelectOnly(selection);
              DoEvents();


              // Set back opacity to normal (reset 0.5)
              generalPanel.Opacity = 1.0;
              DoEvents();


              watch.Stop();
              // Example: 1234 ms gives 1.2 s.
              double elapsedS = Math.Round(watch.ElapsedMilliseconds / 1000.0, 1);

              Main.Log.Log(LogType.Error, 0, LogLevel.Full, "Loaded " + Count + " items in " + elapsedS + " s.");
              if (ProgressChange != null)
              {
                  ProgressChange(this, new ProgressEventArgs(ProgressState.Completed, "Loaded " + Count + " items in " + elapsedS + " s."));
              }

              Main.Log.Log(LogType.Info, 105, LogLevel.Full, "End of KanbanBoard.Refresh.");
          }
          finally
          {
              CursorEx.ReleaseBusy();
          }
      }

      /// <summary>
      /// Adds each number that the set does not already hold.
      /// </summary>
      private void AddUniqueTo(SortedSet<int> list, int[] items)
      {
          foreach (int n in items)
          {
              if (!list.Contains(n))
              {
                  list.Add(n);
              }
          }
      }

      /// <summary>
      /// Adds each item's id once; ids already in the set are skipped.
      /// </summary>
      private void AddUniqueIdsTo(SortedSet<int> list, List<XWorkItem> items)
      {
          foreach (XWorkItem t in items)
          {
              if (!list.Contains(t.Id))
              {
                  list.Add(t.Id);
              }
          }
      }

      /// <summary>
      /// Refresh the height of all the rows, or just one if specified.
      /// </summary>
      /// <param name="index">The index of the rows to refresh or -1 for all.</param>
      private void RefreshRowLayout(int index = -1)
      {
          if (RowGrouping == ViewGrouping.None)
          {
              return; //Not needed for swimlanes...
          }

          // The loop variable hides the rowCount field. It walks every row definition and handles
          // only the requested one unless index is -1.
          for (int rowCount = 0; rowCount < sliceGrid.RowDefinitions.Count; rowCount++)
          {
              if (index == -1 || rowCount == index)
              {
                  int itemsCount = GetRowItemCount(rowCount);
                  double setHeight;
                  if (itemsCount == 0)
                  {
                      setHeight = 28;
                  }
                  else
                  {
                      // The row height is first reset to NaN so each slice can size to its content
                      // before measuring. Example: slices of a row measuring 140 and 310 give a
                      // row of 310, while a row whose slices measure 12 gets the 28-pixel minimum,
                      // matching the header height.
                      SetRowHeight(rowCount, double.NaN);
                      double height = GetRowHeight(rowCount, true);

                      if (Double.IsNaN(height))
                      {
                          setHeight = 28;
                      }
                      else
                      {
                          setHeight = Math.Max(height, 28);
                      }
                  }

                  // The header's count and height are kept equal to the row's, so the headers line
                  // up with the scrolled grid.
                  GetRowHeader(rowCount).Count = itemsCount;
                  GetRowHeader(rowCount).Height = setHeight;
                  SetRowHeight(rowCount, setHeight);
              }
          }
      }

      private void SortSliceItems(List<XWorkItem> l)
      {
          // The comparison is negated, so the order is descending by priority and id, and the most
          // important items take the visible places.
          l.Sort(delegate (XWorkItem a, XWorkItem b)
          {
              return -1 * XWorkItem.CompareByPriorityAndId(a, b);
          });
      }

      private void AddNewRowHeader(int rowIndex, object value, string display)
      {
          // New headers start at 28 pixels, the same minimum that RefreshRowLayout uses.
          KanbanRowHeader rowHeader = new KanbanRowHeader(rowIndex, RowGrouping, value, display);
          rowHeader.Height = 28;
          rowHeader.ContextMenu = rowHeaderContextMenu;
          rowHeader.ContextMenuOpening += RowHeader_ContextMenuOpening;
          rowHeaderPanel.Children.Add(rowHeader);
          RowDefinition rd = new RowDefinition();
          sliceGrid.RowDefinitions.Add(rd);
      }

      /// <summary>
      /// Returns the tallest slice in the row. With measure set, each slice is first measured
      /// against a very large size, so the desired height reflects all its cards rather than the
      /// current constraint.
      /// </summary>
      private double GetRowHeight(int rowIndex, bool measure)
      {
          double maxHeight = 0;
          foreach (KanbanSlice child in sliceGrid.Children)
          {
              double r = Grid.GetRow(child);
              if (r == rowIndex)
              {
                  if (measure)
                  {
                      child.Measure(new System.Windows.Size(100000, 100000));
                  }

                  maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
              }
          }

          return maxHeight;
      }

      /// <summary>
      /// Applies the height to every slice in the row; a height of 0 also collapses them.
      /// </summary>
      private void SetRowHeight(int rowIndex, double height)
      {
          foreach (KanbanSlice child in sliceGrid.Children)
          {
              double r = Grid.GetRow(child);
              if (r == rowIndex)
              {
                  child.Height = height;
                  if (height == 0)
                  {
                      child.Visibility = Visibility.Collapsed;
                  }
              }
          }
      }

      /// <summary>
      /// Creates the slice for one row and column and places it in the grid. Only the first
      /// MaxVisibleItems items become cards, and the rest are counted as hidden. Example: 25 items
      /// without grouping give 20 cards and an InvisibleCount of 5, while with grouping they give
      /// 10 cards and 15 hidden.
      /// </summary>
      private KanbanSlice CreateSlice(int rowIndex, int columnIndex, object rowKey, object columnKey, List<XWorkItem> items)
      {
          XWorkItemState state = XWorkItemState.GetItem((int)columnKey);

          KanbanSlice slice = new KanbanSlice(cardPool);
          slice.Background = state.RgbBrush;

          slice.MaxVisibleItems = (RowGrouping == ViewGrouping.None ? KanbanBoard.defaultCardsPerSlice : KanbanBoard.defaultCardsPerSliceOnSwimlane);
          slice.MaxIncrement = (RowGrouping == ViewGrouping.None ? KanbanBoard.cardsPerSliceIncrement : KanbanBoard.cardsPerSliceIncrementOnSwimlane);
          int count = 0;
          int invisible = 0;
          foreach (XWorkItem t in items)
          {
              count++;
              if (count <= slice.MaxVisibleItems)
              {
                  //Add only visible items
                  Card card = ToCard(t);
                  card.Slice = slice;
                  slice.Add(card);
                  card.Update();

                  // Shown items have just been filled, so their touched mark is cleared.
                  t.touched = false;
              }
              else
              {
                  invisible++;
              }
          }

          // Same width rule as SetColumnWidth: 276 pixels with cards, 64 without.
          slice.Width = (slice.Count > 0 ? 276 : 64);


          // The handlers are attached while ColumnKey is still unset, before the keys are assigned
          // below.
          if (slice.ColumnKey == null)
          {
              slice.DragOver += Slice_DragOver;
              slice.Drop += Slice_Drop;
              slice.LoadMore += NewColumn_LoadMore;

              slice.ContextMenu = sliceContextMenu;
              slice.ContextMenuOpening += Slice_ContextMenuOpening;

              slice.MouseUp += Slice_MouseUp;
              slice.MouseDown += Slice_MouseDown;
              slice.MouseDoubleClick += Slice_MouseDoubleClick;
          }


          slice.Margin = new Thickness(0, 0, 1, 0);
          slice.InvisibleCount = invisible;
          slice.RowIndex = rowIndex;
          slice.RowKey = rowKey;
          slice.ColumnIndex = columnIndex;
          slice.ColumnKey = columnKey;

          // Helpers such as GetColumnSlices and GetRowHeight find slices through these Grid
          // attached values, not through the child order.
          sliceGrid.Children.Add(slice);
          Grid.SetRow(slice, rowIndex);
          Grid.SetColumn(slice, columnIndex);

          return slice;
      }

      /// <summary>
      /// The index matches the column index, because Refresh places headers at positions 0 to
      /// columnCount - 1.
      /// </summary>
      private KanbanColumnHeader GetColumnHeader(int index)
      {
          return (KanbanColumnHeader)columnHeaderPanel.Children[index];
      }

      private KanbanRowHeader GetRowHeader(int index)
      {
          return (KanbanRowHeader)rowHeaderPanel.Children[index];
      }

      private List<KanbanSlice> GetColumnSlices(int columnIndex)
      {
          List<KanbanSlice> list = new List<KanbanSlice>();
          foreach (KanbanSlice child in sliceGrid.Children)
          {
              int c = Grid.GetColumn(child);
              if (c == columnIndex)
              {
                  list.Add(child);
              }
          }

          return list;
      }

      private List<KanbanSlice> GetRowSlices(int rowIndex)
      {
          List<KanbanSlice> list = new List<KanbanSlice>();
          foreach (KanbanSlice child in sliceGrid.Children)
          {
              int r = Grid.GetRow(child);
              if (r == rowIndex)
              {
                  list.Add(child);
              }
          }

          return list;
      }

      /// <summary>
      /// Sums the Count of every slice in the column; the header shows this number.
      /// </summary>
      private int GetColumnCount(int index)
      {
          int result = 0;
          foreach (KanbanSlice child in sliceGrid.Children)
          {
              int c = Grid.GetColumn(child);
              if (c == index)
              {
                  result += child.Count;
              }
          }

          return result;
      }

      /// <summary>
      /// Sums the Count of every slice in the row; an empty row gets the fixed minimum height.
      /// </summary>
      private int GetRowItemCount(int index)
      {
          int result = 0;
          foreach (KanbanSlice child in sliceGrid.Children)
          {
              int r = Grid.GetRow(child);
              if (r == index)
              {
                  result += child.Count;
              }
          }

          return result;
      }

      /// <summary>
      /// A double-click on the empty area of a slice creates an item preset to its state and row.
      /// Double-clicks on cards are handled in Card_PreviewMouseDown instead.
      /// </summary>
      private void Slice_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
          try
          {
              if (CursorEx.IsBusy)
              {
                  e.Handled = true;
                  return;
              }

              KanbanSlice slice = (KanbanSlice)sender;
              NewWorkItemParams par = new NewWorkItemParams();
              if ((RowGrouping == ViewGrouping.Type) && (slice != null))
              {
                  par.TypeId = (int)slice.RowKey;
              }

              if ((RowGrouping == ViewGrouping.Tag) && (slice != null))
              {
                  par.TagId = (int?)slice.RowKey ?? 0;
              }

              par.StateId = (int)slice.ColumnKey;

              NewWorkItem(par);
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// These flags coordinate selection between the card and slice mouse handlers.
      /// Card_PreviewMouseDown marks the event handled, so a click on a card does not reach
      /// Slice_MouseDown, and the flags set by the card survive until Slice_MouseUp.
      /// </summary>
      protected bool justSelectedByMouse;
      protected bool justUnselectedByMouse;
      private Point dragStartPoint;

      private void Slice_MouseDown(object sender, MouseButtonEventArgs e)
      {
          justSelectedByMouse = false;
          justUnselectedByMouse = false;
      }

      /// <summary>
      /// Example: a click on an unselected card selects it and sets justSelectedByMouse, so nothing
      /// more happens here. A click on a selected card unselects it and sets justUnselectedByMouse.
      /// A click on the empty area clears both flags in Slice_MouseDown, so everything is
      /// unselected.
      /// </summary>
      private void Slice_MouseUp(object sender, MouseButtonEventArgs e)
      {
          try
          {
              if (!justSelectedByMouse && !justUnselectedByMouse)
              {
                  UnselectAll();
              }
          }
          catch (Exception ex)
          {
              e.Handled = true;
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// Raises the slice's limit by the increment for the current grouping, then lets SmartRefresh
      /// append the newly allowed cards.
      /// </summary>
      private void NewColumn_LoadMore(object sender, EventArgs e)
      {
          try
          {
              KanbanSlice slice = (KanbanSlice)sender;
              slice.MaxVisibleItems += (RowGrouping == ViewGrouping.None ? KanbanBoard.cardsPerSliceIncrement : KanbanBoard.cardsPerSliceIncrementOnSwimlane);
              SmartRefresh();
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }
      
      /// <summary>
      /// Gathers the selected ids from every slice in slice order, without duplicates. Returns null
      /// when no slice reports a selection, which SelectOnly treats as "leave as is".
      /// </summary>
      public int[] GetSelection()
      {
          List<int> selection = null;

          foreach (KanbanSlice slice in sliceGrid.Children)
          {
              int[] sliceSelection = slice.GetCurrentSelection();
              if (sliceSelection != null)
              {
                  if (selection == null)
                  {
                      selection = new List<int>();
                  }

                  foreach (int id in sliceSelection)
                  {
                      if (!selection.Contains(id))
                      {
                          selection.Add(id);
                      }
                  }
              }
          }

          if (selection != null)
          {
              return selection.ToArray();
          }

          return null;
      }

      public void NewWorkItem()
      {
          NewWorkItem(new NewWorkItemParams());
      }

      /// <summary>
      /// Checks write access and the item limit, then opens the edit form on a new item preset from
      /// par. Parent and tag are added only when their ids are above 0. The board refreshes and
      /// selects the new item only when the form returns true.
      /// </summary>
      public void NewWorkItem(NewWorkItemParams par)
      {
          Main.License.CheckWrite();
          Main.License.CheckAdd(Main.GetTotalWorkItems());

          XWorkItem t = new XWorkItem();
          t.TypeId = par.TypeId;
          t.StateId = par.StateId;

          WorkItemEditForm d = new WorkItemEditForm();
          d.Owner = UIHelper.GetParentWindow(this);

          d.Bind(t);

          if (par.ParentId > 0)
          {
              d.AddParent(par.ParentId);
          }

          if (par.TagId > 0)
          {
              d.AddTag(par.TagId);
          }

          d.ShowDialog();

          if (d.DialogResult != null)
          {
              if ((bool)d.DialogResult)
              {
                  SmartRefresh(new int[] { t.Id });
              }
          }
      }

      /// <summary>
      /// Opens the edit form on an existing item and refreshes, selecting it again, only when the
      /// form returns true.
      /// </summary>
      private void Edit(int workItemId)
      {
          Main.License.CheckWrite();
          XWorkItem t;

          WorkItemEditForm d = new WorkItemEditForm();
          d.Owner = UIHelper.GetParentWindow(this);

          t = XWorkItem.GetItem(workItemId);

          d.Bind(t);
          d.ShowDialog();

          if (d.DialogResult != null)
          {
              if ((bool)d.DialogResult)
              {
                  SmartRefresh(new int[] { t.Id });
              }
          }
      }

      /// <summary>
      /// Takes a card from the pool and fills it. Handlers and the menu are attached only when the
      /// card's WorkItemId is zero or less, which the code treats as a card that was never set up;
      /// attaching them again on a reused card would run each handler twice per event.
      /// </summary>
      protected Card ToCard(XWorkItem t)
      {
          Card card = cardPool.Get();

          bool isNew = (card.WorkItemId <= 0);
          FillCard(t, card);
          if (isNew)
          {
              card.PreviewMouseMove += Card_PreviewMouseMove;
              card.DragLeave += Card_DragLeave;
                  
              card.PreviewMouseDown += Card_PreviewMouseDown;
              card.PreviewMouseUp += Card_PreviewMouseUp;
              card.ContextMenu = itemContextMenu;
              card.ContextMenuOpening += Card_ContextMenuOpening;
          }

          return card;
      }

      /// <summary>
      /// A left-button release on a card that was already selected before this click unselects it,
      /// so clicking a selected card toggles it off. Any other release clears
      /// justUnselectedByMouse.
      /// </summary>
      private void Card_PreviewMouseUp(object sender, MouseButtonEventArgs e)
      {
          try
          {
              if (CursorEx.IsBusy)
              {
                  e.Handled = true;
                  return;
              }

              Card card = (Card)sender;
              if (card == null)
              {
                  return;
              }

              if (e.ChangedButton == MouseButton.Left &&
                  !justSelectedByMouse &&
                  card.IsSelected)
              {
                  Unselect(card.WorkItemId);
                  justUnselectedByMouse = true;
              }
              else
              {
                  justUnselectedByMouse = false;
              }
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }

      }

      /// <summary>
      /// A double-click selects the card and opens the edit form. A left press records the drag
      /// start point and selects the card if needed. A right press selects the card so that its
      /// menu acts on it. Marking the event handled keeps the slice's own mouse handlers out of
      /// card clicks.
      /// </summary>
      private void Card_PreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
          try
          {
              if (CursorEx.IsBusy)
              {
                  e.Handled = true;
                  return;
              }

              Card card = (Card)sender;
              if (card == null)
              {
                  return;
              }

              // The first press of a double-click already ran the branches below, so the second
              // press goes straight to editing.
              if (e.ClickCount > 1)
              {
                  Main.License.CheckWrite();

                  Card ctrl = (Card)sender;
                  SelectOnly(ctrl.WorkItemId);

                  Edit(((Card)sender).WorkItemId);

                  e.Handled = true;
                  return;
              }

              if (e.ChangedButton == MouseButton.Left)
              {
                  justSelectedByMouse = false;

                  dragStartPoint = e.GetPosition(null);

                  if (!card.IsSelected)
                  {
                      SelectOnly(card.WorkItemId);

                      justSelectedByMouse = true;
                  }
              }
              else if (e.ChangedButton == MouseButton.Right)
              {
                  SelectOnly(card.WorkItemId);

                  justSelectedByMouse = true;
              }

              e.Handled = true;
          }
          catch (Exception ex)
          {
              Main.Prompt.ShowError(ex);
          }
      }

      /// <summary>
      /// A null selection leaves the current selection unchanged; otherwise each slice selects only
      /// the given ids among its own cards.
      /// </summary>
      protected void SelectOnly(int[] selection)
      {
          if (selection == null)
          {
              return;
          }

          foreach (KanbanSlice slice in sliceGrid.Children)
          {
              slice.SelectOnly(selection);
          }
      }

      /// <summary>
      /// Each slice selects the card with this id if it holds one and unselects its others.
      /// </summary>
      protected void SelectOnly(int workitemId)
      {
          foreach (KanbanSlice slice in sliceGrid.Children)
          {
              slice.SelectOnly(workitemId);
          }
      }

      protected void Unselect(int workItemId)
      {
          foreach (KanbanSlice slice in sliceGrid.Children)
          {
              slice.Unselect(workItemId);
          }
      }

      protected void UnselectAll()
      {
          foreach (KanbanSlice slice in sliceGrid.Children)
          {
              slice.UnselectAll();
          }
      }
      #endregion Performing operations


      /// <summary>
      /// Acts only when exactly one item is selected; with no selection or several, nothing
      /// happens.
      /// </summary>
      public void Remove()
      {
          int[] selection = GetSelection();

          if (selection != null && selection.Length == 1)
          {
              Remove(selection[0]);
          }
      }

      /// <summary>
      /// Like Remove, acts only on a single selected item.
      /// </summary>
      public void Edit()
      {
          int[] selection = GetSelection();

          if (selection != null && selection.Length == 1)
          {
              Edit(selection[0]);
          }
      }

      /// <summary>
      /// Copies display values from the item to the card. It is called for new cards and for
      /// touched items during SmartRefresh.
      /// </summary>
      protected void FillCard(XWorkItem t, Card c)
      {
          #region Fill card data

          c.WorkItemId = t.Id;

          c.Code = t.Code;
          // The external code is copied only when that field is available in the store settings.
          if(StoreSettings.ExternalCodeFieldCache == OptionalFieldMode.Available)
          {
              c.ExternalCode = t.ExternalCode;
          }

          c.Type = t.Type.Name;
          // The card is marked recurrent when the recurrence reference, read as an unsigned
          // number, is not zero.
          c.IsRecurrent = (uint)t.RecurrenceReference != 0;
          c.TypeBorderThickness = t.Type.BorderThickness;
          c.TypeColor = t.Type.Color;
          c.Parents = t.GetParentsString(", ", false);
          c.Title = t.Title;
          c.HighlightedTags = t.GetTagsString(TagHighlight.Highlighted, ", ", false);
          c.Tags = t.GetTagsString(TagHighlight.Normal, ", ", false);
          c.Priority = t.Priority;


          Range<Effort> effort = t.GetTotalEffort();
          c.Effort = EffortFormatter.ToDisplayString(effort);

          c.StartDate = t.BindingStartDate;
          c.EndDate = t.BindingEndDate; 
          c.DueDate = t.BindingDueDate;

          // Only flags whether a description exists; the text itself is not copied to the card.
          c.extraDescription = !String.IsNullOrWhiteSpace(t.Description);
          #endregion
      }

      /// <summary>
      /// Finds a slice by its keys. Keys are stored as object, so boxed ints are unboxed and
      /// compared by value; == on the boxes would compare references and fail for equal numbers.
      /// </summary>
      protected KanbanSlice GetSlice(object rowKey, object columnKey)
      {
          foreach (KanbanSlice slice in sliceGrid.Children)
          {
              if (((rowKey == null && slice.RowKey == null) || (rowKey is int && slice.RowKey is int && (int)rowKey == (int)slice.RowKey)) &&
                  ((columnKey == null && slice.ColumnKey == null) || (columnKey is int && slice.ColumnKey is int && (int)columnKey == (int)slice.ColumnKey)))
              {
                  return slice;
              }
          }

          return null;
      }

      /// <summary>
      /// Keeps the header strips aligned with the grid: column headers follow the horizontal
      /// offset, and row headers follow the vertical one.
      /// </summary>
      private void scrollPanel_ScrollChanged(object sender, ScrollChangedEventArgs e)
      {
          columnScrollPanel.ScrollToHorizontalOffset(scrollPanel.HorizontalOffset);
          rowScrollPanel.ScrollToVerticalOffset(scrollPanel.VerticalOffset);
      }
  }
}
