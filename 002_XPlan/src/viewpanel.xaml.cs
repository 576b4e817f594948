/*
 * Shows the stored views as a list sorted by name and lets the user add, edit, clone, remove them
 * or pick a default through two context menus, one on the items and one on the empty panel.
 * UpdateViews rebuilds the list from Main.Db.Views. Each item keeps its view id in Tag, and the
 * menu handlers use that id to reach Edit, Clone or Remove. Those methods change the database,
 * refresh the list and raise the public SelectionChanged event when the shown view may differ.
 * Every user action first checks the busy cursor and Main.License.CheckWrite, and any exception is
 * shown through Main.Prompt.ShowError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.Entity;
using System.Xml.Linq;
using XPlan.Filters;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for viewpanel.xaml
    /// </summary>
    public partial class ViewPanel : UserControl
    {
        #region Properties

        /// <summary>
        /// Backing field for Filter; nothing else in this class reads it.
        /// </summary>
        Filter filter;
        public Filter Filter
        {
            get { return filter; }
            set
            {
                filter = value;
            }
        }

        /// <summary>
        /// One menu instance shared by every list item; GetSenderItem uses its PlacementTarget to
        /// tell which item opened it.
        /// </summary>
        private ContextMenu itemContextMenu;
        private ContextMenu freeContextMenu;

        #endregion


        /// <summary>
        /// The null checks keep the menus from being built twice when Refresh has already created
        /// them. Each menu handler is attached here exactly once.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);

                if (this.itemContextMenu == null)
                {
                    InitItemContextMenu();
                }

                if (this.freeContextMenu == null)
                {
                    InitFreeContextMenu();
                }

                // The panel's own menu is shown when the user right-clicks outside any item,
                // because items carry their own ContextMenu.
                this.ContextMenu = freeContextMenu;
                this.ContextMenuOpening += FreeContextMenuOpening;
                itemContextMenu.ContextMenuOpening += ItemContextMenu_ContextMenuOpening;
                // Routed through the preview event so the press never reaches the items, which
                // stops right-click from changing the selection; ItemContextMenuOpening selects
                // the item itself.
                viewPanel.PreviewMouseRightButtonDown += viewPanel_PreviewRightMouseButtonDown;
            }
            catch (Exception exc)
            {
                Main.Prompt.ShowError(exc);
            }
        }

        #region Context Menu Event Handlers

        private void ItemContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // While busy the menu is suppressed by marking the event handled.
                if (Framework.CursorEx.IsBusy)
                {
                    e.Handled = true;
                    return;
                }
                Main.License.CheckWrite();

            }
            catch (Exception exc)
            {
                // Marking the event handled keeps the menu closed when the write check or anything
                // else throws.
                e.Handled = true;
                Main.Prompt.ShowError(exc);
            }
        }

        /// <summary>
        /// Swallows every right-button press on the list.
        /// </summary>
        private void viewPanel_PreviewRightMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        #region Constructors

        public ViewPanel()
        {
            InitializeComponent();


        }

        #endregion

        #region Control Initializers

        private void InitItemContextMenu()
        {
            itemContextMenu = new ContextMenu();

            MenuItem mi = new MenuItem();
            mi.Header = "Edit...";
            mi.Click += editMenuItem_Click;
            ResourcesHelper.TrySetMenuItemIcon(mi, ResourceImage.Edit);
            itemContextMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "Clone";
            ResourcesHelper.TrySetMenuItemIcon(mi, ResourceImage.Clone);
            mi.Click += cloneMenuItem_Click;
            itemContextMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "Remove";
            ResourcesHelper.TrySetMenuItemIcon(mi, ResourceImage.Remove);
            mi.Click += removeMenuItem_Click;
            itemContextMenu.Items.Add(mi);

            mi = new MenuItem();
            // The name lets ItemContextMenuOpening find this entry and enable or disable it.
            mi.Name = setDefaultMenuName;
            mi.Header = "Set to default";
            ResourcesHelper.TrySetMenuItemIcon(mi, ResourceImage.Check);
            mi.Click += setToDefaultMenuItem_Click;
            itemContextMenu.Items.Add(mi);
        }

        private void InitFreeContextMenu()
        {
            freeContextMenu = new ContextMenu();

            MenuItem mi = new MenuItem();
            mi.Header = "Add new view...";
            mi.Click += AddNew_Click;
            ResourcesHelper.TrySetMenuItemIcon(mi, ResourceImage.Add);
            freeContextMenu.Items.Add(mi);
        }

        #endregion

        #region Menu Event Handlers

        protected const string addNewMenuName = "AddNewMenuName";
        protected const string setDefaultMenuName = "SetDefaultMenuName";

        /// <summary>
        /// Attached to each ListBoxItem in UpdateViews, so sender is the item being right-clicked.
        /// It selects that item and enables "Set to default" only when the view's IsDefault is
        /// false. Because the menu is shared, this state must be reset on every opening.
        /// </summary>
        private void ItemContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                Main.License.CheckWrite();

                ListBoxItem lbi = (ListBoxItem)sender;
                if (lbi == null)
                    return;
                // Tag holds the view id set in UpdateViews.
                XView v = Main.Db.Views.Find((int)lbi.Tag);
                lbi.IsSelected = true;
                foreach (var item in lbi.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        MenuItem mi = (MenuItem)item;
                        if (mi.Name == setDefaultMenuName)
                        {
                            if (v.IsDefault)
                            {
                                mi.IsEnabled = false;
                            }
                            else
                            {
                                mi.IsEnabled = true;
                            }
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                // Handled keeps the menu closed after an error, such as a failed write check.
                e.Handled = true;
                Main.Prompt.ShowError(exc);
            }
        }

        /// <summary>
        /// Each click handler below follows the same order: ignore while busy, check write rights,
        /// then act. An exception from any step is caught and shown.
        /// </summary>
        private void AddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Framework.CursorEx.IsBusy)
                {
                    return;
                }
                Main.License.CheckWrite();
                AddNew();

            }
            catch (Exception exc)
            {
                Main.Prompt.ShowError(exc);
            }
        }

        private void cloneMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Framework.CursorEx.IsBusy)
                {
                    return;
                }
                Main.License.CheckWrite();
                ListBoxItem lbi = GetSenderItem(sender);
                if (lbi == null)
                {
                    return;
                }
                Clone((int)lbi.Tag);

            }
            catch (Exception exc)
            {
                Main.Prompt.ShowError(exc);
            }
        }

        private void editMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (Framework.CursorEx.IsBusy)
                {
                    return;
                }
                Main.License.CheckWrite();
                ListBoxItem lbi = GetSenderItem(sender);
                if (lbi == null)
                {
                    return;
                }
                Edit((int)lbi.Tag);

            }
            catch (Exception exc)
            {
                Main.Prompt.ShowError(exc);
            }
        }

        private void removeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Framework.CursorEx.IsBusy)
                {
                    return;
                }
                Main.License.CheckWrite();
                ListBoxItem lbi = GetSenderItem(sender);
                if (lbi == null)
                {
                    return;
                }
                Remove((int)lbi.Tag);

            }
            catch (Exception exc)
            {
                Main.Prompt.ShowError(exc);
            }
        }

        private void setToDefaultMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Framework.CursorEx.IsBusy)
                {
                    return;
                }
                Main.License.CheckWrite();
                ListBoxItem lbi = GetSenderItem(sender);
                if (lbi == null)
                {
                    return;
                }
                // Only stores the id in local settings; the list is not rebuilt, so no item moves
                // or changes.
                LocalSettings.DefaultViewId = (int)lbi.Tag;

            }
            catch (Exception exc)
            {
                Main.Prompt.ShowError(exc);
            }
        }

        /// <summary>
        /// Walks from the clicked entry to its ContextMenu, going up one level when the entry sits
        /// inside a submenu. The menu's PlacementTarget is the ListBoxItem that opened it.
        /// </summary>
        private ListBoxItem GetSenderItem(object menuSender)
        {
            MenuItem mi = (MenuItem)menuSender;
            if (mi.Parent.GetType() == typeof(MenuItem))
            {
                mi = (MenuItem)mi.Parent;
            }
            ContextMenu cm = (ContextMenu)mi.Parent;
            return (ListBoxItem)cm.PlacementTarget;
        }

        #endregion

        #region Methods

        /// <summary>
        /// UpdateViews runs first, so items take whatever itemContextMenu holds at that moment.
        /// </summary>
        public void Refresh()
        {
            UpdateViews();
            if (this.itemContextMenu == null)
            {
                InitItemContextMenu();
            }

            if (this.freeContextMenu == null)
            {
                InitFreeContextMenu();
            }
        }

        /// <summary>
        /// Keeps the selection across the rebuild by remembering the selected id, not the index,
        /// since the sort by name can move items. Example: views "B" (id 5, default) and "A" (id
        /// 3), with id 3 selected. After sorting, A is at index 0 and is reselected. If id 3 was
        /// removed, selIndex stays -1 and B at index 0 is chosen as the default.
        /// </summary>
        public void UpdateViews()
        {
            int selectId = 0;
            if (viewPanel.SelectedIndex >= 0)
            {
                selectId = (int)((ListBoxItem)viewPanel.SelectedItem).Tag;
            }

            // Unhooked so clearing and refilling the list does not raise SelectionChanged for each
            // intermediate change; callers that need the event raise it themselves.
            viewPanel.SelectionChanged -= viewPanel_SelectionChanged;

            viewPanel.Items.Clear();
            var q = Main.Db.Views.OrderBy(vs => vs.Name);
            ListBoxItem lbi;
            int selIndex = -1;
            int defIndex = -1;
            int i = 0;
            foreach (XView v in q)
            {
                lbi = new ListBoxItem();
                lbi.Content = v.Name;
                lbi.Tag = v.Id;
                lbi.ContextMenu = this.itemContextMenu;
                lbi.ContextMenuOpening += ItemContextMenuOpening;
                lbi.MouseDoubleClick += mouseDoubleClick;
                viewPanel.Items.Add(lbi);
                if (v.Id == selectId)
                {
                    selIndex = i;
                }
                if (v.IsDefault)
                {
                    defIndex = i;
                }
                i++;
            }
            if (selIndex >= 0)
            {
                viewPanel.SelectedIndex = selIndex;
            }
            else if (defIndex >= 0)
            {
                viewPanel.SelectedIndex = defIndex;
            }
            else
            {
                // With no match and no default view, the first item is picked.
                viewPanel.SelectedIndex = 0;
            }

            viewPanel.SelectionChanged += viewPanel_SelectionChanged;
        }

        /// <summary>
        /// Double-clicking an item opens the same editor as the "Edit..." menu entry.
        /// </summary>
        private void mouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {

                if (Framework.CursorEx.IsBusy)
                {
                    return;
                }
                Main.License.CheckWrite();
                ListBoxItem lbi = sender as ListBoxItem;
                if (lbi == null)
                    return;
                Edit((int)lbi.Tag);

            }
            catch (Exception exc)
            {
                Main.Prompt.ShowError(exc);
            }
        }

        /// <summary>
        /// Waits until the dispatcher has run all pending work above Background priority by queuing
        /// an empty action at that priority.
        /// </summary>
        private void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                                  new Action(delegate { }));
        }

        public event EventHandler SelectionChanged;

        public int GetSelectedId()
        {
            // With no selected item this is 0, the "no view" value.
            int vid = viewPanel.SelectedItem == null ? 0 : (int)((ListBoxItem)viewPanel.SelectedItem).Tag;
            return vid;
        }

        /// <summary>
        /// Expects an item to be selected; unlike GetSelectedId it has no null check.
        /// </summary>
        public XView GetSelectedView()
        {
            int vid = (int)((ListBoxItem)viewPanel.SelectedItem).Tag;
            return Main.Db.Views.Find(vid);
        }

        public int Count
        {
            // Number of views currently listed.
            get { return viewPanel.Items.Count; }
        }

        private void FreeContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {

                if (Framework.CursorEx.IsBusy)
                {
                    e.Handled = true;
                    return;
                }
                Main.License.CheckWrite();

            }
            catch (Exception exc)
            {
                e.Handled = true;
                Main.Prompt.ShowError(exc);
            }
        }

        /// <summary>
        /// The vid &gt; 0 check skips editing when nothing is selected.
        /// </summary>
        public void EditSelected()
        {
            int vid = GetSelectedId();
            if (vid > 0)
            {
                Edit(vid);
            }
        }
        #endregion


        /// <summary>
        /// Forwards the list's selection change as the control's own event, with this control as
        /// the sender.
        /// </summary>
        private void viewPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                SelectionChanged(this, new EventArgs());

            }
            catch (Exception exc)
            {
                Main.Prompt.ShowError(exc);
            }
        }

        /// <summary>
        /// Binds a new XView to the editor. This method saves nothing itself, and the list is
        /// rebuilt only when the dialog returns true.
        /// </summary>
        public void AddNew()
        {
            Main.License.CheckWrite();
            XView v = new XView();
            ViewEditForm f = new ViewEditForm();
            f.Owner = UIHelper.GetParentWindow(this);
            f.Bind(v);
            f.ShowDialog();
            if (f.DialogResult == true)
            {
                Refresh();
            }
        }
        /// <summary>
        /// Copies of name, filter, quick filter and grouping are taken before the dialog because
        /// the form is bound to the same entity, and afterwards v holds the edited values. A rename
        /// alone needs a rebuild, since the list shows and sorts by name. A change to any of the
        /// four raises SelectionChanged so listeners reload the view.
        /// </summary>
        private void Edit(int id)
        {
            Main.License.CheckWrite();
            XView v = Main.Db.Views.Find(id);
            if (v == null)
            {
                return;
            }
            string vname = v.Name;
            string vfilter = v.Filter;
            string vqfilter = v.QuickFilter;
            ViewGrouping vgrouping = v.RowGrouping;
            ViewEditForm f = new ViewEditForm();
            // AlsoApply is set only for edits, not for new views.
            f.AlsoApply = true;
            f.Owner = UIHelper.GetParentWindow(this);
            f.Bind(v);
            f.ShowDialog();
            if (f.DialogResult == true && vname != v.Name)
            {
                Refresh();
            }
            if (f.DialogResult == true && (vname != v.Name || vfilter != v.Filter || vqfilter != v.QuickFilter || vgrouping != v.RowGrouping))
            {
                SelectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// After confirmation it deletes and saves, then rebuilds the list. SelectionChanged is
        /// raised explicitly because UpdateViews suppresses it while the selection moves off the
        /// removed view.
        /// </summary>
        private void Remove(int id)
        {
            Main.License.CheckWrite();
            XView v = Main.Db.Views.Find(id);
            if (v == null)
            {
                return;
            }
            if (Main.Prompt.AskConfirmation("Do you want to remove the following view?\r\n\r\n" + v.Name))
            {
                Main.Db.Views.Remove(v);
                Main.Db.SaveChanges();
                Refresh();
                SelectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Loads the source through XView.GetItem, adds its Clone result as a new entity and saves.
        /// Refresh keeps the current selection, so the copy appears in the list but is not
        /// selected.
        /// </summary>
        private void Clone(int id)
        {
            Main.License.CheckWrite();
            XView v = XView.GetItem(id);
            if (v == null)
            {
                return;
            }
            Main.Db.Views.Add((XView)v.Clone());
            Main.Db.SaveChanges();
            Refresh();
        }
    }
}
