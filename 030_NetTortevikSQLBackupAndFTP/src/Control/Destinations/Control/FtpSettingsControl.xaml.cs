using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;
using Rebex.Net;
using Rebex.Security.Certificates;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Destination;
using Net.Tortevik.PRINORA.Context.Model.Destination.Ftp;
using Net.Tortevik.PRINORA.Context.Resources;
using Net.Tortevik.SQLBackupAndFTP.Control.Destinations;
using Net.Tortevik.SQLBackupAndFTP.Form.Destination;
using Net.Tortevik.SQLBackupAndFTP.Form.Destination.Ftp;
using Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;
using Net.Tortevik.SQLBackupAndFTP.Security;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Destinations.Control;

public partial class FtpSettingsControl : global::System.Windows.Controls.UserControl, IWithJobDestinationSettingControl
{
	private string _selectedPrivateKeyFile;

	private string _selectedFingerprintFile;

	private bool _isDefaultPortEditing;

	public JobDestinationSettingControl JobDestinationSettings => DestinationBackupSettings;

	public FtpSettingsControl()
	{
		InitializeComponent();
	}

	private void FtpSettingsControl_OnLoaded(object sender, global::System.Windows.RoutedEventArgs e)
	{
		((global::System.Windows.UIElement)HostTextBox).Focus();
	}

	private void PasswordBox_OnPasswordChanged(object sender, global::System.Windows.RoutedEventArgs e)
	{
		global::System.Windows.Controls.PasswordBox passwordBox = sender as global::System.Windows.Controls.PasswordBox;
		FtpAccessInfoModel ftpAccessInfoModel = passwordBox.DataContext as FtpAccessInfoModel;
		if (ftpAccessInfoModel != null)
		{
			ftpAccessInfoModel.Password = passwordBox.Password;
		}
	}

	private void PasswordBox_OnDataContextChanged(object sender, global::System.Windows.DependencyPropertyChangedEventArgs e)
	{
		FtpAccessInfoModel ftpAccessInfoModel = e.OldValue as FtpAccessInfoModel;
		if (ftpAccessInfoModel != null)
		{
			((DataModel)ftpAccessInfoModel).PropertyChanged -= OnFtpAccessInfoPropertyChanged;
		}
		ftpAccessInfoModel = e.NewValue as FtpAccessInfoModel;
		if (ftpAccessInfoModel != null)
		{
			((DataModel)ftpAccessInfoModel).PropertyChanged += OnFtpAccessInfoPropertyChanged;
			PasswordBox.Password = ftpAccessInfoModel.Password;
		}
	}

	private void OnFtpAccessInfoPropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == "Password")
		{
			FtpAccessInfoModel ftpAccessInfoModel = sender as FtpAccessInfoModel;
			if (ftpAccessInfoModel.Password != PasswordBox.Password)
			{
				PasswordBox.Password = ftpAccessInfoModel.Password;
			}
		}
	}

	private void FtpAdvancedSettings_OnRequestNavigate(object sender, global::System.Windows.Navigation.RequestNavigateEventArgs e)
	{
		JobDestinationFtpInfoModel jobDestinationFtpInfoModel = base.DataContext as JobDestinationFtpInfoModel;
		if (jobDestinationFtpInfoModel != null)
		{
			FtpAdvancedSettingsWindow obj = new FtpAdvancedSettingsWindow
			{
				Owner = global::System.Windows.Window.GetWindow(this),
				DataContext = jobDestinationFtpInfoModel.Settings.FtpAdvancedSettings.Clone() as FtpAdvancedSettingsModel
			};
			if (obj.ShowDialog() == true && obj.DataContext is FtpAdvancedSettingsModel ftpAdvancedSettingsModel)
			{
				jobDestinationFtpInfoModel.Settings.FtpAdvancedSettings = ftpAdvancedSettingsModel;
			}
		}
	}

	private void AdvancedSettingsHyperlink_OnRequestNavigate(object sender, global::System.Windows.Navigation.RequestNavigateEventArgs e)
	{
		ChangeAdvancedSettingsVisibility();
	}

	private void AdvancedSettingsIcon_OnMouseLeftButtonUp(object sender, global::System.Windows.Input.MouseButtonEventArgs e)
	{
		ChangeAdvancedSettingsVisibility();
	}

	private void AdvancedSettingsIcon_OnKeyUp(object sender, global::System.Windows.Input.KeyEventArgs e)
	{
		if (e.Key == global::System.Windows.Input.Key.Space)
		{
			ChangeAdvancedSettingsVisibility();
		}
	}

	private void ChangeAdvancedSettingsVisibility()
	{
		IWithAdvancedSettings withAdvancedSettings = base.DataContext as IWithAdvancedSettings;
		withAdvancedSettings.IsFilledAdvancedSettings = !withAdvancedSettings.IsFilledAdvancedSettings;
	}

	private void LoadPrivateKeyFileCommand_CanExecute(object sender, global::System.Windows.Input.CanExecuteRoutedEventArgs e)
	{
		FtpAccessInfoModel ftpAccessInfoModel = e.Parameter as FtpAccessInfoModel;
		e.CanExecute = ftpAccessInfoModel != null && ftpAccessInfoModel.AuthenticationMethod.Value == Net.Tortevik.PRINORA.Context.Model.Security.AuthenticationMethod.Key;
	}

	private void LoadPrivateKeyFileCommand_Executed(object sender, global::System.Windows.Input.ExecutedRoutedEventArgs e)
	{
		global::System.Windows.Window window = global::System.Windows.Window.GetWindow(this);
		global::System.Windows.Forms.OpenFileDialog openFileDialog = SecurityTools.CreateLoadKeyDialog(e, _selectedPrivateKeyFile);
		if (openFileDialog.ShowDialog(new Win32WindowWrapper(window)) != global::System.Windows.Forms.DialogResult.OK)
		{
			return;
		}
		_selectedPrivateKeyFile = openFileDialog.FileName;
		try
		{
			FileInfo fileInfo = new FileInfo(openFileDialog.FileName);
			if (!RequestPasswordWindow.GetKeyPassword(this, fileInfo, out var password))
			{
				return;
			}
			SshPrivateKey obj;
			using (global::System.IO.FileStream stream = fileInfo.Open(global::System.IO.FileMode.Open, global::System.IO.FileAccess.Read, global::System.IO.FileShare.Read))
			{
				obj = new SshPrivateKey(stream, password);
			}
			FtpAccessInfoModel ftpAccessInfoModel = e.Parameter as FtpAccessInfoModel;
			using MemoryStream memoryStream = new MemoryStream();
			obj.Save(memoryStream, null, SshPrivateKeyFormat.Pkcs8);
			ftpAccessInfoModel.SshPrivateKey = global::System.Convert.ToBase64String(memoryStream.ToArray(), 0, (int)memoryStream.Length);
		}
		catch (System.Exception exception)
		{
			App.ShowErrorMessage(exception);
		}
	}

	private void ClearPrivateKeyCommand_CanExecute(object sender, global::System.Windows.Input.CanExecuteRoutedEventArgs e)
	{
		FtpAccessInfoModel ftpAccessInfoModel = e.Parameter as FtpAccessInfoModel;
		e.CanExecute = ftpAccessInfoModel != null && !string.IsNullOrEmpty(ftpAccessInfoModel.SshPrivateKey);
	}

	private void ClearPrivateKeyCommand_Executed(object sender, global::System.Windows.Input.ExecutedRoutedEventArgs e)
	{
		(e.Parameter as FtpAccessInfoModel).SshPrivateKey = null;
	}

	private void LoadFingerPrintKeyFileCommand_CanExecute(object sender, global::System.Windows.Input.CanExecuteRoutedEventArgs e)
	{
		FtpSettingsModel ftpSettingsModel = e.Parameter as FtpSettingsModel;
		e.CanExecute = ftpSettingsModel != null && ftpSettingsModel.VerifyServerFingerprint;
	}

	private void LoadFingerPrintKeyFileCommand_Executed(object sender, global::System.Windows.Input.ExecutedRoutedEventArgs e)
	{
		global::System.Windows.Window window = global::System.Windows.Window.GetWindow(this);
		global::System.Windows.Forms.OpenFileDialog openFileDialog = SecurityTools.CreateLoadKeyDialog(e, _selectedFingerprintFile);
		if (openFileDialog.ShowDialog(new Win32WindowWrapper(window)) != global::System.Windows.Forms.DialogResult.OK)
		{
			return;
		}
		_selectedFingerprintFile = openFileDialog.FileName;
		try
		{
			FileInfo fileInfo = new FileInfo(openFileDialog.FileName);
			if (fileInfo.Length > 5120)
			{
				throw new InvalidOperationException(string.Format(Resource.Ui_FileTooLargeErrorMessage1, fileInfo.FullName));
			}
			SshPublicKey obj;
			using (global::System.IO.FileStream stream = fileInfo.Open(global::System.IO.FileMode.Open, global::System.IO.FileAccess.Read, global::System.IO.FileShare.Read))
			{
				using MemoryStream memoryStream = new MemoryStream();
				stream.CopyTo(memoryStream);
				string @string = Encoding.ASCII.GetString(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
				if (!@string.StartsWith("---- BEGIN SSH2 PUBLIC KEY ----"))
				{
					Regex regex = new Regex("(\\s+|^)(?'b64'AAAAB3NzaC1yc2EAAAA[A-Za-z0-9+\\/\\r\\n]+={0,2})", RegexOptions.Multiline);
					Match match = regex.Match(@string);
					if (!match.Success)
					{
						throw new ArgumentException("Invalid or unsupported file format.");
					}
					memoryStream.SetLength(0L);
					using StreamWriter writer = new StreamWriter(memoryStream, Encoding.ASCII, 1024, leaveOpen: true);
					writer.WriteLine("---- BEGIN SSH2 PUBLIC KEY ----");
					writer.Write(match.Groups["b64"].Value);
					writer.WriteLine();
					writer.WriteLine("---- END SSH2 PUBLIC KEY ----");
					writer.Flush();
				}
				memoryStream.Position = 0L;
				obj = new SshPublicKey(memoryStream);
			}
			(e.Parameter as FtpSettingsModel).ServerFingerprint = string.Join(":", from p in obj.Fingerprint.ToArray(SignatureHashAlgorithm.MD5)
				select p.ToString("x2"));
		}
		catch (System.Exception exception)
		{
			App.ShowErrorMessage(exception);
		}
	}

	private void RequestFingerprintFromServerCommand_CanExecute(object sender, global::System.Windows.Input.CanExecuteRoutedEventArgs e)
	{
		JobDestinationFtpInfoModel jobDestinationFtpInfoModel = e.Parameter as JobDestinationFtpInfoModel;
		e.CanExecute = jobDestinationFtpInfoModel?.Settings.VerifyServerFingerprint == true && !((DataModel)jobDestinationFtpInfoModel.Settings).EnumerateErrors().Any((global::System.Tuple<string, DataErrorInfo> x) => x.Item1 == "HostName") && !((DataModel)jobDestinationFtpInfoModel.AccessInfo).EnumerateErrors().Any((global::System.Tuple<string, DataErrorInfo> x) => x.Item1 == "UserName");
	}

	private void RequestFingerprintFromServerCommand_Executed(object sender, global::System.Windows.Input.ExecutedRoutedEventArgs e)
	{
		JobDestinationFtpInfoModel jobDestinationFtpInfoModel = e.Parameter as JobDestinationFtpInfoModel;
		RequestFingerprintModel dataContext = new RequestFingerprintModel(jobDestinationFtpInfoModel, Resource.Ui_Enum_FtpProtocol_Sftp, $"{jobDestinationFtpInfoModel.Settings.HostName}:{jobDestinationFtpInfoModel.Settings.Port}", null);
		if (new RequestFingerprintWindow
		{
			Owner = global::System.Windows.Window.GetWindow(this),
			DataContext = dataContext
		}.ShowDialog() == true)
		{
			jobDestinationFtpInfoModel.Settings.ServerFingerprint = dataContext.Data?.FirstOrDefault((FingerprintKeyDataModel x) => x.Key == "ServerPublicKeyFingerprint")?.Value ?? throw new InvalidOperationException("The server fingerprint is empty.");
		}
	}

	private void UserControl_DataContextChanged(object sender, global::System.Windows.DependencyPropertyChangedEventArgs e)
	{
		JobDestinationFtpInfoModel jobDestinationFtpInfoModel = e.OldValue as JobDestinationFtpInfoModel;
		if (jobDestinationFtpInfoModel != null)
		{
			global::System.Windows.WeakEventManager<JobDestinationFtpInfoModel, global::System.ComponentModel.PropertyChangingEventArgs>.RemoveHandler(jobDestinationFtpInfoModel, "PropertyChanging", OnJobDestinationFtpInfoModelPropertyChanging);
			global::System.Windows.WeakEventManager<JobDestinationFtpInfoModel, global::System.ComponentModel.PropertyChangedEventArgs>.RemoveHandler(jobDestinationFtpInfoModel, "PropertyChanged", OnJobDestinationFtpInfoModelPropertyChanged);
			OnJobDestinationFtpInfoModelPropertyChanging(jobDestinationFtpInfoModel, new global::System.ComponentModel.PropertyChangingEventArgs("Settings"));
		}
		JobDestinationFtpInfoModel jobDestinationFtpInfoModel2 = e.NewValue as JobDestinationFtpInfoModel;
		if (jobDestinationFtpInfoModel2 != null)
		{
			global::System.Windows.WeakEventManager<JobDestinationFtpInfoModel, global::System.ComponentModel.PropertyChangingEventArgs>.AddHandler(jobDestinationFtpInfoModel2, "PropertyChanging", OnJobDestinationFtpInfoModelPropertyChanging);
			global::System.Windows.WeakEventManager<JobDestinationFtpInfoModel, global::System.ComponentModel.PropertyChangedEventArgs>.AddHandler(jobDestinationFtpInfoModel2, "PropertyChanged", OnJobDestinationFtpInfoModelPropertyChanged);
			OnJobDestinationFtpInfoModelPropertyChanged(jobDestinationFtpInfoModel2, new global::System.ComponentModel.PropertyChangedEventArgs("Settings"));
		}
	}

	private void OnJobDestinationFtpInfoModelPropertyChanging(object sender, global::System.ComponentModel.PropertyChangingEventArgs e)
	{
		if (!(e.PropertyName == "Settings"))
		{
			return;
		}
		if (sender is JobDestinationFtpInfoModel jobDestinationFtpInfoModel)
		{
			FtpSettingsModel settings = jobDestinationFtpInfoModel.Settings;
			if (settings != null)
			{
				global::System.Windows.WeakEventManager<FtpSettingsModel, global::System.ComponentModel.PropertyChangingEventArgs>.RemoveHandler(settings, "PropertyChanging", OnSettingsPropertyChanging);
				global::System.Windows.WeakEventManager<FtpSettingsModel, global::System.ComponentModel.PropertyChangedEventArgs>.RemoveHandler(settings, "PropertyChanged", OnSettingsPopertyChanged);
			}
		}
	}

	private void OnJobDestinationFtpInfoModelPropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (!(e.PropertyName == "Settings"))
		{
			return;
		}
		if (!(sender is JobDestinationFtpInfoModel jobDestinationFtpInfoModel))
		{
			return;
		}
		FtpSettingsModel settings = jobDestinationFtpInfoModel.Settings;
		if (settings != null)
		{
			global::System.Windows.WeakEventManager<FtpSettingsModel, global::System.ComponentModel.PropertyChangingEventArgs>.AddHandler(settings, "PropertyChanging", OnSettingsPropertyChanging);
			global::System.Windows.WeakEventManager<FtpSettingsModel, global::System.ComponentModel.PropertyChangedEventArgs>.AddHandler(settings, "PropertyChanged", OnSettingsPopertyChanged);
		}
	}

	private void OnSettingsPropertyChanging(object sender, global::System.ComponentModel.PropertyChangingEventArgs e)
	{
		if (e.PropertyName == "Protocol")
		{
			FtpSettingsModel model = sender as FtpSettingsModel;
			_isDefaultPortEditing = FtpSettingsModel.EnumerateDefaultProtocolValues().Where((FtpSettingsModel.DefaultProtocolValues x) => x.Protocol == model.Protocol).Any((FtpSettingsModel.DefaultProtocolValues x) => x.Port == model.Port);
		}
	}

	private void OnSettingsPopertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (!(e.PropertyName == "Protocol") || !_isDefaultPortEditing)
		{
			return;
		}
		FtpSettingsModel model = sender as FtpSettingsModel;
		FtpSettingsModel.DefaultProtocolValues defaultProtocolValues = FtpSettingsModel.EnumerateDefaultProtocolValues().Where((FtpSettingsModel.DefaultProtocolValues x) => x.Protocol == model.Protocol).Single();
		model.Port = defaultProtocolValues.Port;
		_isDefaultPortEditing = false;
	}

	private void DestinationPathVariablesHint_OnRequestNavigate(object sender, global::System.Windows.Navigation.RequestNavigateEventArgs e)
	{
		try
		{
			using (System.Diagnostics.Process.Start(e.Uri.ToString()))
			{
			}
		}
		catch (System.Exception exception)
		{
			App.ShowErrorMessage(exception);
		}
	}
}
