/*
 * Lets the user get a MySQL bin folder path, either by a download run through the application-wide
 * download controller or by choosing an existing folder. The chosen path goes into the
 * MySqlBinPathResolverModel held as DataContext, and DialogResult reports success. Handlers for
 * the controller's progress and end events are attached in SourceInitialized and detached in
 * Closing. Closing is refused while the resolver says a download is running. Each controller event
 * is queued to the window's dispatcher and ignored unless its URL matches the selected version's
 * URL.
 */
#region Using...

using System;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Resources;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials.DbmsBinPathResolver.MySql;
using Net.Tortevik.PRINORA.Context.ChannelToService.OperationHandlers.DbmsBinPathResolver.MySql;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;
using Forms = System.Windows.Forms;
using PRINORA.Channel.Contract.DataContract.Enum;

#endregion

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
  /// <summary> Окно проверки, загрузки и очистки файлов mysql из amazon
  /// </summary>
  public partial class MySqlBinFilesDownloadWindow : Window
  {
    #region Constructors

    public MySqlBinFilesDownloadWindow()
    {
      InitializeComponent();
    }

    #endregion

    #region Private properties

    /// <summary> Модель резолвера mysql бинариек DataContext для этого окна
    /// </summary>
    private MySqlBinPathResolverModel Resolver => DataContext as MySqlBinPathResolverModel;

    #endregion

    #region Event handlers

    /// <summary> Обработчик события Window_SourceInitialized 
    /// </summary>
    private void MySqlBinFilesDownloadWindow_OnSourceInitialized(object sender, EventArgs e)
    {
      // These calls run in SourceInitialized because that is when WPF has created the window
      // handle that icon and caption-button changes act on.
      WindowTools.RemoveIcon(this);
      WindowTools.DisableWindowButton(this, WindowTools.WindowButton.Minimize);
      WindowTools.DisableWindowButton(this, WindowTools.WindowButton.Maximize);

      // The controller belongs to the AppModel singleton, so these handlers keep this window
      // reachable until Closing removes them.
      var controller = AppModel.Instance.AppController.MySqlBinFilesDownloadController;
      controller.DownloadProgress += OnDownloadProgress;
      controller.DownloadEnded += OnDownloadEnded;
    }

    /// <summary> Обработчик события Window_Closing 
    /// </summary>
    private void MySqlBinFilesDownloadWindow_OnClosing(object sender, CancelEventArgs e)
    {
      var resolver = Resolver;
      // A close attempt during a download is cancelled and returns before the handlers are
      // detached. The user must cancel the download first, and IsDownloading is cleared in
      // OnDownloadEnded.
      if(resolver != null && resolver.IsDownloading)
      {
        e.Cancel = true;
        return;
      }

      var controller = AppModel.Instance.AppController.MySqlBinFilesDownloadController;
      controller.DownloadProgress -= OnDownloadProgress;
      controller.DownloadEnded -= OnDownloadEnded;
    }

    /// <summary> Обработчик события прогресса загрузки - <see cref="MySqlBinFilesDownloadProgressEventArgs"/>
    /// </summary>
    private void OnDownloadProgress(object sender, MySqlBinFilesDownloadProgressEventArgs e)
    {
      // BeginInvoke only queues the work, so the resolver is read from DataContext when the work
      // runs, not when the event is raised.
      Dispatcher.BeginInvoke((Action) (() =>
        {
          var resolver = Resolver;
          if ((resolver == null) || !IsCurrentOperation(resolver, e.DownloadUrl)) return;
          
          resolver.CurrentStage = e.Stage;
          resolver.Percent = e.Percent;
        }));
    }

    /// <summary> Обработчик события завершения загрузки - <see cref="MySqlBinFilesDownloadEndedEventArgs"/>
    /// </summary>
    private void OnDownloadEnded(object sender, MySqlBinFilesDownloadEndedEventArgs e)
    {
      Dispatcher.BeginInvoke((Action)(() =>
      {
        var resolver = Resolver;
        if((resolver == null) || !IsCurrentOperation(resolver, e.DownloadUrl)) return;

        // This is cleared before the switch so that Close() in the success branch passes the
        // IsDownloading check in OnClosing instead of being cancelled.
        resolver.IsDownloading = false;

        switch (e.Result)
        {
          case ActionResult.Success:
          {
            // On success, ResultPath receives the downloaded bin folder, DialogResult true reports
            // success to the opener, and the window closes.
            resolver.ResultPath = e.BinPath;
            DialogResult = true;
            Close();
            break;
          }
          case ActionResult.Cancel:
          {
            // A cancelled download clears any earlier error and resets progress, leaving the
            // window open for another attempt.
            resolver.ErrorMessage = null;
            resolver.Percent = 0d;
            break;
          }
          case ActionResult.Error:
          {
            // The error is kept on the model for binding and also shown in a message box. A null
            // message is shown as empty text.
            resolver.ErrorMessage = e.ErrorMessage;
            resolver.Percent = 0d;
            MessageBox.Show(this, e.ErrorMessage ?? string.Empty, Resource.Ui_MySqlBinFilesDownloadFailedTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            break;
          }
        }
      }));
    }

    /// <summary> Проверяет, что событие относится к текущему выбранному пользователем варианту загрузки (значению элемента <see cref="MySqlBinFilesDownloadVersionItemModel"/>) 
    /// </summary>
    private static bool IsCurrentOperation(MySqlBinPathResolverModel resolver, string downloadUrl)
    {
      // With no selected version, every controller event is ignored.
      var version = resolver.SelectedVersion;
      return (version != null) && string.Equals(version.DownloadUrl, downloadUrl, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary> Обработчик события CancelButton_Click 
    /// </summary>
    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
      var resolver = Resolver;
      if (resolver == null) return;
      
      // While a download runs, the button only requests cancellation and the window stays open.
      // Otherwise it closes the dialog with false.
      if(resolver.IsDownloading)
      {
        resolver.CancelMySqlBinFilesDownloadCommand.Execute(null);
        return;
      }

      DialogResult = false;
      Close();
    }

    /// <summary> Обработчик события LicenseHyperlink_OnClick 
    /// </summary>
    private void LicenseHyperlink_OnClick(object sender, RoutedEventArgs e)
    {
      // The null-conditional chain yields null when there is no resolver or no selected version.
      var url = Resolver?.SelectedVersion?.LicenseUrl;

      // This check sits outside the try, so a missing URL is thrown rather than passed to
      // App.ShowErrorMessage.
      if (string.IsNullOrEmpty(url))
      {
        throw new ArgumentNullException(nameof(url));
      }

      try
      {
        // The using block disposes the Process object that Start returns. Failures from Start are
        // reported through App.ShowErrorMessage.
        using (Process.Start(url))
        {
        }
      }
      catch (Exception errors)
      {
        App.ShowErrorMessage(errors);
      }
    }

    /// <summary> Обработчик события SpecifyExistingPath_Click 
    /// </summary>
    private void SpecifyExistingPathHyperlink_OnClick(object sender, RoutedEventArgs e)
    {
      var resolver = Resolver;
      if (resolver == null) return;

      // The dialog starts at the last ResultPath if that folder still exists, otherwise at
      // DetectedPath. A null DetectedPath becomes an empty SelectedPath.
      var initialDirectoryPath = resolver.ResultPath;
      if (string.IsNullOrEmpty(initialDirectoryPath)
          || !System.IO.Directory.Exists(initialDirectoryPath))
      {
        initialDirectoryPath = resolver.DetectedPath;
      }

      var folderBrowserDialog = new Forms.FolderBrowserDialog
      {
        ShowNewFolderButton = false,
        Description = Resource.Ui_PathToMySQLBinFolderLabel,
        SelectedPath = initialDirectoryPath ?? string.Empty
      };
      // The WPF window is wrapped so the WinForms dialog can take it as its owner.
      if (folderBrowserDialog.ShowDialog(new Win32WindowWrapper(this)) == Forms.DialogResult.OK)
      {
        // The picked folder is accepted as the result without inspecting its contents.
        resolver.ResultPath = folderBrowserDialog.SelectedPath;
        DialogResult = true;
        Close();
      }
    }
    #endregion
  }
}
