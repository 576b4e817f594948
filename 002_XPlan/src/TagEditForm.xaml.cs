/*
 * Edits one tag's name and highlight flag in a modal dialog. Bind copies the tag into the controls
 * and must run first, since Validate and WriteDb both read the stored tag. Saving, by button or
 * Return key, checks write access, validates the name against existing tags, writes the values
 * back, saves the shared database context and closes with DialogResult true. Escape and Cancel
 * close through the edit helper instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace XPlan {
public partial class TagEditForm: Window {
    XTag                   tag;
    protected WindowEditHelper editHelper;
    protected WindowHelper helper;

public TagEditForm() {
   InitializeComponent();
   helper=new WindowHelper(this);
   editHelper=new WindowEditHelper(this);
   return;
   }

public void Bind(XTag tag) {
   this.tag=tag;
   nameBox.Text=tag.Name;
   highlightBox.IsChecked=tag.Highlight;
   nameBox.Focus();
   return;
   }

protected override void OnKeyUp(KeyEventArgs e) {
   base.OnKeyUp(e);
   if(e.Key==Key.Escape) {
      editHelper.CancelClose();
      return;
      }

   if(e.Key==Key.Return) {
      saveButton_Click(this,e);
      return;
      }
   }

private bool Validate() {
   if(string.IsNullOrWhiteSpace(nameBox.Text)) {
      editHelper.OnValidationFailed(nameBox,"Name required");
      return false;
      }

   // Only the first tag with this name is checked; a System tag yields "Reserved name." and any
   // other yields "Duplicated name.".
   var tags=XTag.ItemsByName(nameBox.Text);
   // A stored tag may keep its own name: renaming tag 5 fails only if the match has an Id other
   // than 5. A new tag fails on any match.
   if(tag.Id>0) {
      if(tags!=null
         &&tags.Count()>0
         &&tags.First().Id!=tag.Id) {
         
         if(tags.First().System)
            editHelper.OnValidationFailed(nameBox,"Reserved name.");
         else
            editHelper.OnValidationFailed(nameBox,"Duplicated name.");
         return false;
         }
      }
   else {
      if(tags!=null
         &&tags.Count()>0) {

         if(tags.First().System)
            editHelper.OnValidationFailed(nameBox,"Reserved name.");
         else
            editHelper.OnValidationFailed(nameBox,"Duplicated name.");
         return false;
         }
      }

   return true;
   }

private void WriteDb() {
   tag.Name=nameBox.Text;
   tag.Highlight=highlightBox.IsChecked??false;
   // An Id of zero or less marks a tag not yet stored, so it gets an Id and is added; changes to
   // stored tags are saved by change tracking alone.
   if(tag.Id<=0) {
      tag.SetNewId();
      Main.Db.Tags.Add(tag);
      }
   Main.Db.SaveChanges();
   return;
   }

private void saveButton_Click(object sender,RoutedEventArgs e) {
   try {
      SaveAndClose();
   }
   catch(Exception ex) {
      Main.Prompt.ShowError(ex);
   }
   }

private void SaveAndClose() {
   // Runs before validation; if it throws, saveButton_Click shows the error and the dialog stays
   // open.
   Main.License.CheckWrite();
   if(!Validate())
      return;
   WriteDb();
   DialogResult=true;
   Close();
   return;
   }

private void cancelButton_Click(object sender,RoutedEventArgs e) {
   try {
      editHelper.CancelClose();
   }
   catch(Exception ex) {
      Main.Prompt.ShowError(ex);
   }
   }
}
}
