/*
 * Shows a modal progress window while an AbstractCommand runs and routes the outcome to
 * caller-supplied callbacks. The constructor subscribes to the command's BeforeExecute,
 * AfterExecute and Error events. Each event reads a TestArgsModel from the event parameter and
 * records the result on it. BeforeExecute opens a new progress dialog, and AfterExecute closes it
 * and runs the success action unless the run was cancelled. Error runs the error action unless
 * cancelled. Dispose closes any visible dialog, unsubscribes and drops all references, so the
 * manager should be disposed when the command is no longer watched.
 */
using System;
using System.Windows;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm;
using Net.Tortevik.SQLBackupAndFTP.Properties;
using NLog;

namespace Net.Tortevik.SQLBackupAndFTP.Form.Tools
{
  public class AsynсCommandProgressManager: IDisposable
  {

    private Action _afterExecuteSuccessAction;
    private Action<Exception> _errorAction;

    private TestProgressWindow _dialog;

    public AbstractCommand Command { get; private set; }
    public Window Owner { get; private set; }

    private string ProgressHeader { get; }
    public string SubTitle { get; }

    public AsynсCommandProgressManager(AbstractCommand command, Window owner, string progressHeader, Action afterExecuteSuccessAction, Action<Exception> errorAction, string subTitle = "")
    {
      _afterExecuteSuccessAction = afterExecuteSuccessAction;
      _errorAction = errorAction;
      
      Command = command;
      Owner = owner;
      ProgressHeader = progressHeader;
      SubTitle = subTitle;

      command.AfterExecute += Command_AfterExecute;
      command.BeforeExecute += Command_BeforeExecute;
      command.Error += Command_Error;
    }

    private void Command_BeforeExecute(object sender, CommandEventArgs e)
    {
      var args = e.Parameter as TestArgsModel;
      // BeginInvoke rather than Invoke: ShowDialog blocks until the dialog closes, so this keeps
      // the thread raising the event from waiting on it.
      Owner.Dispatcher.BeginInvoke(new Action(() =>
      {
        // Closes a dialog left over from an earlier run; only the most recent one is tracked in
        // _dialog.
        _dialog?.Close();
        _dialog = new TestProgressWindow(ProgressHeader, SubTitle)
        {
          Owner = Owner,
          TestArgs = args,
        };
        _dialog.ShowDialog();
      }));
    }
    
    private void Command_Error(object sender, CommandErrorEventArgs e)
    {
      var args = e.Parameter as TestArgsModel;
      args.IsSucces = false;
      // A cancelled run reports nothing to the caller, though IsSucces is still set to false.
      if (!args.IsCancelled && _errorAction != null)
      {
        Owner.Dispatcher.Invoke(() =>
        {
          _errorAction(e.Error);
        });
      }
      // Flags the error handled whether or not the callback ran.
      e.IsHandled = true;
    }

    private void Command_AfterExecute(object sender, CommandEventArgs e)
    {
      var args = e.Parameter as TestArgsModel;
      // A cancelled run gives IsSucces false; a completed one gives true.
      args.IsSucces = !e.IsCancelled;
      if (!args.IsCancelled)
      {
        Owner.Dispatcher.Invoke(() =>
        {
          // On cancellation this block is skipped, so the dialog is not closed here.
          if (_dialog != null && _dialog.IsVisible)
            _dialog.Close();
          _afterExecuteSuccessAction?.Invoke();
        });
      }
    }
    

    private void Unsubscribe()
    {
      if (Command != null)
      {
        Command.AfterExecute -= Command_AfterExecute;
        Command.BeforeExecute -= Command_BeforeExecute;
        Command.Error -= Command_Error;
      }
    }
    
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_dialog != null && _dialog.IsVisible)
        {
          // A failure to close is only logged, so the unsubscription and reference clearing below
          // still run.
          try
          {
            _dialog.Close();
          }
          catch (Exception e)
          {
            Log.Error(e, "Dispose");
          }
        }

        // Unsubscribe checks Command, so it must run before Command is set to null.
        Unsubscribe();
        _afterExecuteSuccessAction = null;
        _errorAction = null;
        this.Command = null;
        Owner = null;
      }
    }

    private static Logger Log
    {
      // The logger is looked up again on every access instead of being cached.
      get { return LogManager.GetCurrentClassLogger(); }
    }

  }
}
