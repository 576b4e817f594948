/*
 * Shows prompt windows for errors, warnings, plain messages and Yes/No/Cancel questions, each
 * built the same way with a fixed title, a tone and button captions. Every public method raises
 * Notifying before it creates the window and Notified after Show returns, so subscribers can act
 * around each prompt. Only the two confirmation methods use Show's result.
 */
using System;
using XPlan;

namespace XPlan
{
  public class PromptManager
  {
    #region Events

    public delegate void NotificationEventHandler(object sender, EventArgs e);
    public event EventHandler Notifying;
    public event EventHandler Notified;
    /// <summary>
    /// Does nothing when no handler is attached.
    /// </summary>
    protected void OnNotifying()
    {
      if (this.Notifying != null)
      {
        this.Notifying(this, new EventArgs());
      }
    }
    protected void OnNotified()
    {
      if (this.Notified != null)
      {
        this.Notified(this, new EventArgs());
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Appends the message of every exception in the InnerException chain, separated by a blank
    /// line; an exception with one inner exception gives "outer\r\n\r\ninner".
    /// </summary>
    public void ShowError(Exception ex)
    {
      var innerException = ex.InnerException;
      String message = ex.Message;
      while (innerException != null)
      {
        message += "\r\n\r\n" + innerException.Message;
        innerException = innerException.InnerException;
      }
      this.ShowError(message);
    }
    public void ShowError(String message)
    {
      this.OnNotifying();
      var form = new PromptWindow();
      form.Title = "XPlan";
      form.Message = message;
      form.Tone = PromptTone.Error;
      form.Button1Text = "OK";
      form.CancelButton = 1;
      form.DefaultButton = 1;
      form.Show();
      this.OnNotified();
    }
    public void ShowWarning(String message)
    {
      this.OnNotifying();
      var form = new PromptWindow();
      form.Title = "XPlan";
      form.Message = message;
      form.Tone = PromptTone.Warning;
      form.Button1Text = "OK";
      form.CancelButton = 1;
      form.DefaultButton = 1;
      form.Show();
      this.OnNotified();
    }
    public void ShowMessage(String message)
    {
      this.OnNotifying();
      var form = new PromptWindow();
      form.Title = "XPlan";
      form.Message = message;
      form.Tone = PromptTone.None;
      form.Button1Text = "OK";
      form.CancelButton = 1;
      form.DefaultButton = 1;
      form.Show();
      this.OnNotified();
    }
    /// <summary>
    /// Only Button1 (Yes) gives true; No, Cancel and any other result give false.
    /// </summary>
    public Boolean AskConfirmation(String message)
    {
      this.OnNotifying();
      var form  = new PromptWindow();
      form.Title = "XPlan";
      form.Message = message;
      form.Tone = PromptTone.None;
      form.Button1Text = "Yes";
      form.Button2Text = "No";
      form.Button3Text = "Cancel";
      form.CancelButton = 3;
      form.DefaultButton = 1;
      var result = form.Show();
      this.OnNotified();
      return result == PromptWindowResult.Button1 ? true : false;
    }
    /// <summary>
    /// defaultAction chooses the preselected button: Yes selects 1, No selects 2, and Cancel or any
    /// other value selects 3. As in AskConfirmation, only Button1 returns true.
    /// </summary>
    public Boolean AskWarningConfirmation(String message, PromptAction defaultAction = PromptAction.Cancel)
    {
      this.OnNotifying();
      PromptWindow form = new PromptWindow();
      form.Title = "XPlan";
      form.Message = message;
      form.Tone = PromptTone.Warning;
      form.Button1Text = "Yes";
      form.Button2Text = "No";
      form.Button3Text = "Cancel";
      form.CancelButton = 3;
      if (defaultAction == PromptAction.Yes)
      {
        form.DefaultButton = 1;
      }
      else if (defaultAction == PromptAction.No)
      {
        form.DefaultButton = 2;
      }
      else
      {
        form.DefaultButton = 3;
      }

      var result = form.Show();
      this.OnNotified();
      return result == PromptWindowResult.Button1 ? true : false;
    }

    #endregion

  }
}
