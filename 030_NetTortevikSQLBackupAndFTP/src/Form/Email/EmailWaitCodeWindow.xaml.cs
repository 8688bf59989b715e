/*
 * Keeps a code-entry dialog open while an email OAuth confirmation runs, and reacts to the outcome
 * of the ConfirmCommand on its EmailOauthModel data context. The _shown flag gates subscription:
 * handlers are attached on the first activation, removed on close, and moved from the old to the
 * new model if the data context changes while shown. On success the dialog closes with a true
 * result; on error the message is shown and the window stays open. Both outcomes are marshalled
 * onto the window's dispatcher.
 */
using System;
using System.Windows;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Destination;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email.Command;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;

namespace Net.Tortevik.SQLBackupAndFTP.Form.Email
{
  /// <summary>
  /// Interaction logic for EmailWaitCodeWindow.xaml
  /// </summary>
  public partial class EmailWaitCodeWindow : Window
  {
    #region Fields

    #endregion

    #region .Ctor

    public EmailWaitCodeWindow()
    {
      InitializeComponent();
    }

    #endregion

    #region Events

    private void Window_SourceInitialized(object sender, EventArgs e)
    {
      WindowTools.RemoveIcon(this);
    }

    private void EmailWaitCodeWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
      CodeTextBox.Focus();
    }


    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);
      // OnActivated runs each time the window gains focus, so the flag keeps the handlers from
      // being attached more than once.
      if (!_shown)
      {
        if(DataContext is EmailOauthModel model)
          SetDataContext(model);
        _shown = true;
      }
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);
      // Detaches the handlers so the model's command no longer calls into this closed window.
      if (_shown)
      {
        if (DataContext is EmailOauthModel model)
          DropDataContext(model);
        _shown = false;
      }
    }
    #endregion
    
    #region Functions

    private bool _shown = false;

    private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Before the first activation nothing is attached, so changes are ignored here; OnActivated
      // then subscribes to whatever the DataContext is at that point.
      if (_shown)
      {
        if(e.OldValue is EmailOauthModel oldModel)
          DropDataContext(oldModel);
        if (e.NewValue is EmailOauthModel newModel)
          SetDataContext(newModel);
      }
    }

    private void SetDataContext(EmailOauthModel dataContext)
    {
      var command = dataContext.ConfirmCommand;
      command.AfterExecute += ConfirmCommand_AfterExecute;
      command.Error += ConfirmCommand_Error;
    }

    private void DropDataContext(EmailOauthModel dataContext)
    {
      var command = dataContext.ConfirmCommand;
      command.AfterExecute -= ConfirmCommand_AfterExecute;
      command.Error -= ConfirmCommand_Error;
    }

    private void ConfirmCommand_AfterExecute(object sender, CommandEventArgs e)
    {
      if (_shown && sender is EmailConfirmOauthCommand command)
      {
        var model = command.EmailModel;
        Dispatcher.BeginInvoke(new Action(() =>
        {
          // Checked again inside the queued callback because the window may have closed between
          // scheduling and running it.
          if (_shown)
          {
            model.State = Oauth2AuthState.Successful;
            // Setting DialogResult closes the dialog, and OnClosed then detaches the handlers.
            DialogResult = true;
          }
        }));
      }
    }

    private void ConfirmCommand_Error(object sender, CommandErrorEventArgs e)
    {
      // Set before any check, so the error is flagged handled even when this window is no longer
      // shown.
      e.IsHandled = true;
      if (_shown && sender is EmailConfirmOauthCommand command)
      {
        var model = command.EmailModel;
        Dispatcher.BeginInvoke(new Action(() =>
        {
          if (_shown)
          {
            model.State = Oauth2AuthState.Error;
            App.ShowErrorMessage(e.Error);
          }
        }));
      }
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

    #endregion
  }
}
