using System.ComponentModel;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.DownAlert;

namespace Net.Tortevik.PRINORA.Context.Model.CommonSettings
{
	/// <summary>
	/// The service's "down alert" (mail the addresses when the service is down): loaded from the
	/// service; after <see cref="SetAutoSave"/> each change is saved at once.
	/// </summary>
	public class DownAlertModel : ModelBase
	{
		private readonly DesktopChannelHandler _channel;
		private bool _isActiveDownAlert;
		private string _downAlertEmailList;
		private bool _autoSave;
		private bool _loading;

		public DownAlertModel(DesktopChannelHandler channel = null)
		{
			_channel = channel;
			LoadCommand = CommandFactory.Create(p => Load());
			SaveCommand = CommandFactory.Create(p => Save());
		}

		public bool IsActiveDownAlert
		{
			get { return _isActiveDownAlert; }
			set { SetField(ref _isActiveDownAlert, value); }
		}

		public string DownAlertEmailList
		{
			get { return _downAlertEmailList; }
			set { SetField(ref _downAlertEmailList, value); }
		}

		public DelegateCommand LoadCommand { get; }

		public DelegateCommand SaveCommand { get; }

		/// <summary>From now on each change of the settings is saved to the service (once).</summary>
		public void SetAutoSave()
		{
			if (!_autoSave)
			{
				_autoSave = true;
				PropertyChanged += OnChanged;
			}
		}

		/// <summary>Takes the state the service told (its callback on a failed change), without saving it back.</summary>
		public void Take(DownAlertInfo info)
		{
			_loading = true;
			try
			{
				IsActiveDownAlert = info?.IsActiveDownAlert ?? false;
				DownAlertEmailList = info?.DownAlertEmailList;
			}
			finally
			{
				_loading = false;
			}
		}

		public DownAlertInfo ToContract()
		{
			return new DownAlertInfo { IsActiveDownAlert = IsActiveDownAlert, DownAlertEmailList = DownAlertEmailList };
		}

		private void OnChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!_loading)
			{
				Save();
			}
		}

		private void Load()
		{
			Take(Channel.RunF(s => s.LoadDownAlertInfo()).GetValueOrThrow());
		}

		private void Save()
		{
			var info = ToContract();
			Channel.RunF(s => s.SaveDownAlertInfo(info)).GetValueOrThrow();
		}

		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;
	}
}
