using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.License;

namespace Net.Tortevik.PRINORA.Context.Model.CommonSettings
{
	/// <summary>
	/// The licence as the service holds it. The app only shows it and hands a key the user enters
	/// to the service, which alone decides (<see cref="ActivateLicenseKeyCommand"/>,
	/// <see cref="RemoveLicenseCommand"/>). <see cref="Alert"/> is raised for the free licence (or none
	/// known), until the user closes the notice.
	/// </summary>
	public class LicenseStateModel : ModelBase
	{
		private readonly DesktopChannelHandler _channel;
		private LicenseInfo _info;
		private bool _alert;
		private string _activationKey;

		public LicenseStateModel(DesktopChannelHandler channel = null)
		{
			_channel = channel;
			UpdateLicenseCommand = CommandFactory.Create(p => Take(Channel.RunF(s => s.GetLicense(p is bool sync && sync)).GetValueOrThrow()));
			ActivateLicenseKeyCommand = CommandFactory.Create(
				p => Take(Channel.RunF(s => s.ActivateLicenseKey(ActivationKey.Trim())).GetValueOrThrow()),
				p => !string.IsNullOrWhiteSpace(ActivationKey));
			RemoveLicenseCommand = CommandFactory.Create(p => Take(Channel.RunF(s => s.RemoveLicense()).GetValueOrThrow()));
		}

		public LicenseInfo Info
		{
			get { return _info; }
			private set
			{
				if (SetField(ref _info, value))
				{
					OnPropertyChanged(nameof(About));
					OnPropertyChanged(nameof(EndPoints));
				}
			}
		}

		public bool Alert
		{
			get { return _alert; }
			set { SetField(ref _alert, value); }
		}

		/// <summary>The key the user typed in the licence window.</summary>
		public string ActivationKey
		{
			get { return _activationKey; }
			set { SetField(ref _activationKey, value); }
		}

		/// <summary>The licence's web pages (buy, renew...), as the service gave them.</summary>
		public LicenseEndpointInfo EndPoints => Info?.LicenseEndpoint ?? new LicenseEndpointInfo();

		public AppAboutModel About => new AppAboutModel(Info?.LicenseType);

		/// <summary>Reads the licence from the service (true as parameter: the service asks its server again).</summary>
		public DelegateCommand UpdateLicenseCommand { get; }

		public DelegateCommand ActivateLicenseKeyCommand { get; }

		public DelegateCommand RemoveLicenseCommand { get; }

		/// <summary>Takes a licence the service gave (also from its callback).</summary>
		public void Take(LicenseInfo info)
		{
			Info = info;
			Alert = info == null || info.LicenseType == LicenseType.Free;
		}

		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;
	}
}
