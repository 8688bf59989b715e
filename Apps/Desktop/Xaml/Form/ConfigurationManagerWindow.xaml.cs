using System;
using System.Windows;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
	/// <summary>The state of the service's configuration import, read from the service and updated by its callback.</summary>
	public partial class ConfigurationManagerWindow : Window
	{
		public ConfigurationManagerWindow()
		{
			InitializeComponent();
		}

		private void ConfigurationManagerWindow_OnLoaded(object sender, RoutedEventArgs e)
		{
			var callback = AppModel.Instance.AppController.ChannelHandler.Callback;
			// Unsubscribed on Closed, so the long-lived callback neither keeps nor updates a
			// closed window.
			callback.Notified += OnNotified;
			Closed += (s, a) => callback.Notified -= OnNotified;
			Refresh();
		}

		private void OnNotified(object sender, CallbackEventArgs e)
		{
			// Only the import's finish notification counts. Its first argument is the info, and
			// null shows that nothing was imported.
			if (e.Name == nameof(DesktopAppServiceCallback.OperationConfigurationFinished))
			{
				// The callback may arrive off the UI thread, so the text is set through the
				// window's dispatcher.
				Dispatcher.BeginInvoke(new Action(() => Show(e.Args[0] as InoutConfigurationInfo)));
			}
		}

		private void RefreshButton_OnClick(object sender, RoutedEventArgs e)
		{
			Refresh();
		}

		private void Refresh()
		{
			try
			{
				Show(AppModel.Instance.AppController.ChannelHandler.RunF(s => s.GetImportConfigurationInfo()).GetValueOrThrow());
			}
			catch (Exception ex)
			{
				// A failed read shows its message in place of the state.
				StateTextBlock.Text = ex.Message;
			}
		}

		private void Show(InoutConfigurationInfo info)
		{
			StateTextBlock.Text = info == null
				? "No configuration was imported."
				: string.Format("{0}: {1}", info.OperationType, info.IsSuccess ? "done" : info.ErrorMessage);
		}
	}
}
