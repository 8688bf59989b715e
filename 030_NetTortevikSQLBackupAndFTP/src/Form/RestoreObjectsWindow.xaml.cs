/*
 * Shows a RestoreObjectsModel taken from DataContext and loads its restore objects while the
 * window is loaded. In Loaded, the window attaches its error handler to LoadRestoreObjectsCommand
 * and executes the command. In Unloaded, or when DataContext is replaced, it calls
 * DropListneRestoreAction on the model and detaches the handler. A new DataContext is loaded at
 * once only if the window is already loaded; otherwise Loaded does it. Command errors are reported
 * through App.ShowErrorMessage.
 */
#region Using...

using System;
using System.Windows;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.JobDetailLog;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;

#endregion

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
  /// <summary> Окно для выбора баз данных для восстановления из резервной копии
  /// </summary>
  public partial class RestoreObjectsWindow : Window
  {
    #region Fields

    /// <summary>
    /// This flag is true between Loaded and Unloaded and decides whether a DataContext change
    /// should start loading immediately.
    /// </summary>
    private bool _loaded;

    #endregion

    #region Constructors

    /// <summary> Constructor
    /// </summary>
    public RestoreObjectsWindow()
    {
      InitializeComponent();
    }
    #endregion

    #region Event handlers

    /// <summary> Обработчик the SourceInitialized event 
    /// </summary>

    private void RestoreObjectsWindows_OnSourceInitialized(object sender, EventArgs e)
    {
      // The icon and caption buttons are changed here because the window handle exists from
      // SourceInitialized on.
      WindowTools.RemoveIcon(this);
      WindowTools.DisableWindowButton(this, WindowTools.WindowButton.Minimize);
      WindowTools.DisableWindowButton(this, WindowTools.WindowButton.Maximize);
    }
    /// <summary> Обработчик the Loaded event
    /// </summary>
    private void RestoreObjectsWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
      _loaded = true;

      var restoreObjects = DataContext as RestoreObjectsModel;
      if(restoreObjects != null)
      {
        // The handler is attached before Execute so that an error raised during this run reaches
        // it.
        restoreObjects.LoadRestoreObjectsCommand.Error += LoadRestoreObjectsCommand_Error;
        restoreObjects.LoadRestoreObjectsCommand.Execute(null);
      }
    }
    /// <summary> Обработчик the LoadRestoreObjectsCommand error
    /// </summary>
    private void LoadRestoreObjectsCommand_Error(object sender, CommandErrorEventArgs e)
    {
      App.ShowErrorMessage(e.Error);
    }
    /// <summary> Обработчик the Unloaded event
    /// </summary>
    private void RestoreObjectsWindow_OnUnloaded(object sender, RoutedEventArgs e)
    {
      _loaded = false;

      var restoreObjects = DataContext as RestoreObjectsModel;
      if(restoreObjects != null)
      {
        // If the window is loaded again, Loaded re-attaches the handler and reruns the command.
        restoreObjects.DropListneRestoreAction();
        restoreObjects.LoadRestoreObjectsCommand.Error -= LoadRestoreObjectsCommand_Error;
      }
    }
    /// <summary> Обработчик the DataContextChanged event
    /// </summary>
    private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var oldRestoreObjects = e.OldValue as RestoreObjectsModel;
      if(oldRestoreObjects != null)
      {
        // The old model is released whether or not the window is loaded.
        oldRestoreObjects.DropListneRestoreAction();
        oldRestoreObjects.LoadRestoreObjectsCommand.Error -= LoadRestoreObjectsCommand_Error;
      }

      // Example: DataContext set before Loaded gives OldValue null and _loaded false, so nothing
      // runs here and Loaded performs the first load.
      if (_loaded)
      {
        var restoreObjects = e.NewValue as RestoreObjectsModel;
        if(restoreObjects != null)
        {
          restoreObjects.LoadRestoreObjectsCommand.Error += LoadRestoreObjectsCommand_Error;
          restoreObjects.LoadRestoreObjectsCommand.Execute(null);
        }
      }
    }
    /// <summary> Обработчик the Closed event
    /// </summary>
    private void Window_Closed(object sender, EventArgs e)
    {
      (sender as Window)?.Owner?.Focus();
    }
    #endregion
  }
}
