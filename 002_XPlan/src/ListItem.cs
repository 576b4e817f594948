/*
 * ListItem pairs a stored value with the text shown for it in dropdowns and compares by both. Two
 * EventArgs classes carry a filter string and a progress report to event handlers.
 */
using System;

namespace XPlan {
  public class ListItem {

    /// <summary>
    /// A null left side equals only a null right side; otherwise the comparison goes to Equals, so
    /// the operators and Equals agree.
    /// </summary>
    public static bool operator ==(ListItem a, ListItem b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
    public static bool operator !=(ListItem a, ListItem b) { return !(a == b); }

    /// <summary>
    /// The database value
    /// </summary>
    public object mValue;

    /// <summary>
    /// The description
    /// </summary>
    public string mDescription;

    public ListItem(object value, string description) {
      mValue = value; mDescription = description;
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      // Only an exact ListItem matches, not a subclass; Value is then compared with object.Equals,
      // which accepts null values, and Description by string equality.
      if (obj.GetType() != typeof(ListItem)) return false;
      ListItem o = obj as ListItem;
      if (!object.Equals(Value, o.Value)) return false;
      if (Description != o.Description) return false;
      return true;
    }

    public override int GetHashCode() {
      // Built from the same two members that Equals compares, so equal items hash alike.
      return HashCode.Combine(Value, Description);
    }

    /// <summary>
    /// Shows the description in dropdowns
    /// </summary>
    public string Description {
      get { return mDescription; }
    }
    
    /// <summary>
    /// The value stored in the database
    /// </summary>
    public object Value {
      get { return mValue; }
    }

    /// <summary>
    /// Lets a control that shows items through ToString display the description.
    /// </summary>
    public override string ToString() {
      return Description;
    }
  }

  public class NewFilterEventArgs : EventArgs {
    private string filter;

    public NewFilterEventArgs(string filter) {
      this.filter = filter;
    }

    public string Filter {
      get { return filter; }
    }
  }

  public class ProgressEventArgs : EventArgs {
    private ProgressState state;
    private string message;
    private float? progress;

    /// <summary>
    /// Without a progress value, Progress stays null, for reports that have only a state and a
    /// message.
    /// </summary>
    public ProgressEventArgs(ProgressState state, string message) {
      this.state = state;
      this.message = message;
      this.progress = null;
    }

    public ProgressEventArgs(ProgressState state, string message, float progress) {
      this.state = state;
      this.message = message;
      this.progress = progress;
    }

    public ProgressState State { get { return state; } }
    public string Message { get { return message; } }
    public float? Progress { get { return progress; } }

  }

}
