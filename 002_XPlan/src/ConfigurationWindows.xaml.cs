/*
 * Two dialog windows list and maintain the work item states and the saved views held in Main.Db,
 * each showing its rows in a grid. Every button, double-click and key handler forwards to a
 * NewItem, EditItem, RemoveItem or move method and turns any exception into an error prompt
 * through Main.Prompt. The add, edit, remove and move methods call Main.License.CheckWrite first.
 * They then open a bound edit dialog or call SaveChanges, set Changed and call Refresh, which
 * reloads the set and reselects the touched row. States keep a user-set order that can be swapped
 * with a neighbour, while views are listed by name and one may be marked as the default in
 * LocalSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace XPlan {
  /// <summary>
  /// Interaction logic for StatesEditWindow.xaml
  /// </summary>
  public partial class StatesEditForm: Window {
    /// <summary>
    /// Set to true after an accepted add, edit, removal or move, so the code that opened the window
    /// can tell whether the data changed; nothing here resets it.
    /// </summary>
    public bool Changed;
    protected WindowHelper helper;

    /// <summary>
    /// Hooks the grid double-click to editing and fills the grid before the window is shown.
    /// </summary>
    public StatesEditForm() {
      InitializeComponent();
      helper = new WindowHelper(this);

      grid.MouseDoubleClick += Grid_MouseDoubleClick;
      Refresh();
    }

    private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
      try {
        EditItem();
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }

    public void AddNew_Click(object sender, RoutedEventArgs e) {
      try {
        NewItem();
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }
    public void Edit_Click(object sender, RoutedEventArgs e) {
      try {
        EditItem();
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }
    public void Up_Click(object sender, RoutedEventArgs e) {
      try {
        MoveItemUp();
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }
    public void Down_Click(object sender, RoutedEventArgs e) {
      try {
        MoveItemDown();
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }
    public void Remove_Click(object sender, RoutedEventArgs e) {
      try {
        RemoveItem();
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }


    public void NewItem() {
      Main.License.CheckWrite();

      // The whole set is enumerated to count it, and a new state is refused only when that count
      // is already greater than XWorkItemState.MaxWorkItemStates.
      if (Main.Db.WorkItemStates.ToList().Count() > XWorkItemState.MaxWorkItemStates) {
        Main.Prompt.ShowError("Maximum number of states reached.");
        return;
      }

      XWorkItemState item = new XWorkItemState();

      StateEditForm form = new StateEditForm();
      // A new state starts white; the grid is refreshed with it selected only when the dialog
      // returns true.
      item.RgbColor = System.Windows.Media.Colors.White;
      form.Owner = this;
      form.Bind(item);
      form.ShowDialog();
      if (form.DialogResult == true) {
        Changed = true;
        Refresh(item);
      }
    }

    protected void EditItem() {
      // An empty grid or no selection makes this a silent no-op, and the license check runs only
      // once the grid has rows.
      if (grid.Items.Count <= 0) return;
      Main.License.CheckWrite();

      XWorkItemState item = (XWorkItemState)grid.SelectedItem;
      if (item == null) return;
      StateEditForm form = new StateEditForm();
      form.Owner = this;
      form.Bind(item);
      form.ShowDialog();
      if (form.DialogResult == true) {
        Changed = true;
        Refresh(item);
      }
    }

    /// <summary>
    /// Enumerating the set loads its rows into the context so that Local, which holds the tracked
    /// entities, is complete. The grid binds to Local sorted by Order, so grid indexes follow the
    /// stored order that MoveItemUp and MoveItemDown swap. A state passed in is scrolled to and
    /// selected.
    /// </summary>
    protected void Refresh(XWorkItemState selected = null) {
      Main.Db.WorkItemStates.ToList();
      grid.ItemsSource = Main.Db.WorkItemStates.Local.OrderBy(i => i.Order);
      if (selected != null) {
        grid.ScrollIntoView(selected);
        grid.SelectedItem = selected;
      }
    }

    protected void RemoveItem() {
      // Removal is refused while only one state is listed, so the grid is never emptied, and also
      // when XWorkItem.IsStateUsed reports work items in the selected state; the row is removed
      // and saved only after confirmation.
      if (grid.Items.Count <= 0) return;
      if (grid.Items.Count == 1) {
        Main.Prompt.ShowWarning("At least one work item state must be there.");
        return;
      }
      Main.License.CheckWrite();

      XWorkItemState item = (XWorkItemState)grid.SelectedItem;
      if (item == null) return;
      if (XWorkItem.IsStateUsed(item.Id)) {
        Main.Prompt.ShowWarning("The state '" + item.Name + "' contains work items and cannot be removed.");
        return;
      }

      if (Main.Prompt.AskConfirmation("Do you want to remove the '" + item.Name + "' state?")) {
        Main.Db.WorkItemStates.Remove(item);
        Main.Db.SaveChanges();

        Changed = true;
        Refresh();
      }
    }

    /// <summary>
    /// Swaps the Order of the selected state with the one above it; a selection at index 0 or
    /// below, or fewer than two rows, leaves everything unchanged.
    /// </summary>
    protected void MoveItemUp() {
      if (grid.Items.Count < 2) return;
      if (grid.SelectedIndex < 1) return;
      Main.License.CheckWrite();

      XWorkItemState nCurrent = (XWorkItemState)grid.Items[grid.SelectedIndex];
      XWorkItemState nUp = (XWorkItemState)grid.Items[grid.SelectedIndex - 1];

      if (nCurrent == null || nUp == null) return;

      int tmp1 = nCurrent.Order;
      int tmp2 = nUp.Order;

      // The swap takes two saves: first both rows get the temporary values 100000 and 100001, then
      // each gets the other's old value, so no save writes a value the other row still holds in
      // the store. For the selected order 3 and the order 2 above it, the pair goes 3,2 to
      // 100000,100001 and then to 2,3.
      nCurrent.Order = 100000;
      nUp.Order = 100001;
      Main.Db.SaveChanges();

      nCurrent.Order = tmp2;
      nUp.Order = tmp1;
      Main.Db.SaveChanges();

      Changed = true;
      // Reselecting the moved row lets repeated clicks keep moving the same state.
      Refresh(nCurrent);
    }

    protected void MoveItemDown() {
      // The last row cannot move down: with 5 rows, index 4 is above 5 - 2 = 3 and returns, and no
      // selection (-1) returns too.
      if (grid.Items.Count < 2) return;
      if (grid.SelectedIndex < 0 || grid.SelectedIndex > grid.Items.Count - 2) return;

      Main.License.CheckWrite();

      XWorkItemState nCurrent = (XWorkItemState)grid.Items[grid.SelectedIndex];
      XWorkItemState nDown = (XWorkItemState)grid.Items[grid.SelectedIndex + 1];

      if (nCurrent == null || nDown == null) return;

      int tmp1 = nCurrent.Order;
      int tmp2 = nDown.Order;

      // Same two-save swap through temporary orders as in MoveItemUp, with the row below instead
      // of the row above.
      nCurrent.Order = 100000;
      nDown.Order = 100001;
      Main.Db.SaveChanges();

      nCurrent.Order = tmp2;
      nDown.Order = tmp1;
      Main.Db.SaveChanges();

      Changed = true;
      Refresh(nCurrent);
    }

    private void helpButton_Click(object sender, RoutedEventArgs e) {
      try {
        Help.ShowHelp(HelpPage.States, this);
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }

    /// <summary>
    /// F1 opens help, F2 edits, Delete removes and either plus key adds, each with the same error
    /// prompt as the buttons.
    /// </summary>
    private void Window_KeyUp(object sender, KeyEventArgs e) {
      try {
        if (e.Key == Key.F1) Help.ShowHelp(HelpPage.States, this);
        else if (e.Key == Key.F2) EditItem();
        else if (e.Key == Key.Delete) RemoveItem();
        else if (e.Key == Key.Add || e.Key == Key.OemPlus) NewItem();
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }
  }

  /// <summary>
  /// Interaction logic for ViewsEditWindow.xaml
  /// </summary>
  public partial class ViewsEditForm: Window {
    public bool Changed;
    protected WindowHelper helper;

    /// <summary>
    /// Same setup as the states window: double-click edits and the grid is filled at once.
    /// </summary>
    public ViewsEditForm() {
      InitializeComponent();
      helper = new WindowHelper(this);

      grid.MouseDoubleClick += Grid_MouseDoubleClick;
      Refresh();
    }

    private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
      try {
        EditItem();
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }

    public void AddNew_Click(object sender, RoutedEventArgs e) {
      try {
        NewItem();
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }
    public void Edit_Click(object sender, RoutedEventArgs e) {
      try {
        EditItem();
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }
    public void Remove_Click(object sender, RoutedEventArgs e) {
      try {
        RemoveItem();
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }

    /// <summary>
    /// Unlike new states, new views have no count limit or starting color; the view is selected in
    /// the grid only when the dialog returns true.
    /// </summary>
    public void NewItem() {
      Main.License.CheckWrite();

      XView item = new XView();

      ViewEditForm form = new ViewEditForm();
      form.Owner = this;
      form.Bind(item);
      form.ShowDialog();
      if (form.DialogResult == true) {
        Changed = true;
        Refresh(item);
      }
    }

    /// <summary>
    /// Views are listed alphabetically by Name, so this window has no up or down moves; Local is
    /// filled first by enumerating the set.
    /// </summary>
    protected void Refresh(XView selected = null) {
      Main.Db.Views.ToList();
      grid.ItemsSource = Main.Db.Views.Local.OrderBy(i => i.Name);
      if (selected != null) {
        grid.ScrollIntoView(selected);
        grid.SelectedItem = selected;
      }
    }

    protected void EditItem() {
      if (grid.Items.Count <= 0) return;

      Main.License.CheckWrite();

      XView item = (XView)grid.SelectedItem;
      if (item == null) return;

      ViewEditForm form = new ViewEditForm();
      form.Owner = this;
      form.Bind(item);
      form.ShowDialog();
      if (form.DialogResult == true) {
        Changed = true;
        Refresh(item);
      }
    }

    /// <summary>
    /// A selected view can be removed after confirmation; if it is the default, the stored default
    /// id is cleared first so LocalSettings no longer refers to it.
    /// </summary>
    protected void RemoveItem() {
      if (grid.Items.Count <= 0) return;
      Main.License.CheckWrite();

      XView item = (XView)grid.SelectedItem;
      if (item == null) return;

      if (Main.Prompt.AskConfirmation("Do you want to remove the '" + item.Name + "' view?")) {
        if (item.IsDefault) LocalSettings.DefaultViewId = null;

        Main.Db.Views.Remove(item);
        Main.Db.SaveChanges();

        Changed = true;
        Refresh();
      }
    }

    /// <summary>
    /// The default view is kept as an id in LocalSettings rather than in the database; the selected
    /// view's id replaces any earlier default, and Refresh reselects the view.
    /// </summary>
    private void SetDefault_Click(object sender, RoutedEventArgs e) {
      try {
        Main.License.CheckWrite();
        if (grid.SelectedItem != null) {
          XView item = (XView)grid.SelectedItem;
          LocalSettings.DefaultViewId = item.Id;
          Changed = true;
          Refresh(item);
        }
        else {
          Main.Prompt.ShowWarning("No current item.");
        }
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }

    /// <summary>
    /// Clears the stored default whichever view is selected; a selection is still required and only
    /// decides what Refresh reselects.
    /// </summary>
    private void UnsetDefault_Click(object sender, RoutedEventArgs e) {
      try {
        Main.License.CheckWrite();
        if (grid.SelectedItem != null) {
          XView item = (XView)grid.SelectedItem;
          LocalSettings.DefaultViewId = null;
          Changed = true;
          Refresh(item);
        }
        else {
          Main.Prompt.ShowWarning("No current item.");
        }
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }

    private void helpButton_Click(object sender, RoutedEventArgs e) {
      try {
        Help.ShowHelp(HelpPage.Views, this);
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }

    /// <summary>
    /// Same key map as the states window, with help pointing at the views page.
    /// </summary>
    private void Window_KeyUp(object sender, KeyEventArgs e) {
      try {
        if (e.Key == Key.F1) Help.ShowHelp(HelpPage.Views, this);
        else if (e.Key == Key.F2) EditItem();
        else if (e.Key == Key.Delete) RemoveItem();
        else if (e.Key == Key.Add || e.Key == Key.OemPlus) NewItem();
      }
      catch (Exception x) {
        Main.Prompt.ShowError(x);
      }
    }
  }
}
