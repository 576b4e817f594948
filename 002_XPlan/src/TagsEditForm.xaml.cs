/*
 * Lists the non-system tags in a grid and lets the user add, edit or remove them by buttons,
 * double-click or keys. Adding and editing open TagEditForm modally, which itself writes to the
 * database; this window only refreshes and reselects the tag afterwards. Removal asks for
 * confirmation, deletes and saves here. The Added, Edited and Removed flags record which kinds of
 * change were confirmed, for whoever opened the window to read after it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace XPlan {
public partial class TagsEditForm: Window {
    /// <summary>
    /// Set only after a confirmed change and never cleared here.
    /// </summary>
    public bool Added;
    public bool Edited;
    public bool Removed;
    protected WindowHelper helper;

public TagsEditForm() {
   InitializeComponent();
   helper=new WindowHelper(this);
   grid.MouseDoubleClick+=Grid_MouseDoubleClick;
   Refresh();
   return;
   }

private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
   try {
      EditItem();
   }
   catch(Exception ex) {
      Main.Prompt.ShowError(ex);
   }
   }

public void AddNew_Click(object sender,RoutedEventArgs e) {
   try {
      NewItem();
   }
   catch(Exception ex) {
      Main.Prompt.ShowError(ex);
   }
   }

public void Edit_Click(object sender,RoutedEventArgs e) {
   try {
      EditItem();
   }
   catch(Exception ex) {
      Main.Prompt.ShowError(ex);
   }
   }

public void Remove_Click(object sender,RoutedEventArgs e) {
   try {
      RemoveItem();
   }
   catch(Exception ex) {
      Main.Prompt.ShowError(ex);
   }
   }

public void NewItem() {
   Main.License.CheckWrite();
   XTag tag=new XTag();
   TagEditForm form=new TagEditForm();
   form.Owner=this;
   form.Bind(tag);
   form.ShowDialog();
   // Only DialogResult true counts; a cancelled or closed dialog leaves the flags and grid as they
   // were.
   if(form.DialogResult.HasValue&&form.DialogResult.Value==true) {
      Added=true;
      Refresh(tag);
      }
   return;
   }

protected void EditItem() {
   // The empty-grid check comes before CheckWrite, so an empty list returns without a write check.
   if(grid.Items.Count<=0)
      return;
   Main.License.CheckWrite();
   XTag tag=(XTag)grid.SelectedItem;
   if(tag==null)
      return;
   TagEditForm form=new TagEditForm();
   form.Owner=this;
   form.Bind(tag);
   form.ShowDialog();
   if(form.DialogResult.HasValue&&form.DialogResult.Value==true) {
      Edited=true;
      // The dialog changed the tracked tag in place, so Refresh only rebinds and reselects it.
      Refresh(tag);
      }
   return;
   }

protected void Refresh(XTag selected=null) {
   // Loads every tag into the context so that Local holds them all. System tags are then filtered
   // out, so reserved tags never appear or get edited here.
   Main.Db.Tags.ToList();
   grid.ItemsSource=Main.Db.Tags.Local.Where(w => !w.System).OrderBy(i => i.Name);
   if(selected!=null) {
      grid.ScrollIntoView(selected);
      grid.SelectedItem=selected;
      }
   return;
   }

protected void RemoveItem() {
   if(grid.Items.Count<=0)
      return;
   Main.License.CheckWrite();
   XTag tag=(XTag)grid.SelectedItem;
   if(tag==null)
      return;
   // Explicitly loads the links so the count reflects stored work items before asking.
   Main.Db.Entry(tag).Collection(s => s.WorkItemLinks).Load();
   if(tag.WorkItemLinks.ToList().Count>0) {
      // Tags in use get a warning that includes the link count; declining either prompt leaves the
      // tag untouched.
      if(!Main.Prompt.AskWarningConfirmation("The tag '"+tag.Name+"' is used by "+tag.WorkItemLinks.Count+" work item/s.\r\n\r\nDo you want to remove it?",
         PromptAction.Cancel))
         return;
      }
   else {
      if(!Main.Prompt.AskConfirmation("Do you want to remove the '"+tag.Name+"' tag?"))
         return;
      }
   Main.Db.Tags.Remove(tag);
   Main.Db.SaveChanges();
   Removed=true;
   Refresh();
   return;
   }

private void helpButton_Click(object sender,RoutedEventArgs e) {
   try {
      Help.ShowHelp(HelpPage.Tags,this);
   }
   catch(Exception ex) {
      Main.Prompt.ShowError(ex);
   }
   }

private void Window_KeyUp(object sender,KeyEventArgs e) {
   try {
      if(e.Key==Key.F1) {
         Help.ShowHelp(HelpPage.Tags,this);
         }
      else if(e.Key==Key.F2) {
         EditItem();
         }
      else if(e.Key==Key.Delete) {
         RemoveItem();
         }
      else if(e.Key==Key.Add||e.Key==Key.OemPlus) {
         NewItem();
         }
   }
   catch(Exception ex) {
      Main.Prompt.ShowError(ex);
   }
   }
}
}
