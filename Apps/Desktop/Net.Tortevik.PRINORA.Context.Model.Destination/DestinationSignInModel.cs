using System;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Box;
using PRINORA.Channel.Contract.DataContract.Destination.Dropbox;
using PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;
using PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.PRINORA.Context.Model.Destination
{
	/// <summary>
	/// The sign-in of a cloud destination (OAuth 2: Dropbox, Google Drive, OneDrive, OneDrive for
	/// Business, Box, Yandex Disk): the service gives the address where the user signs in
	/// (<see cref="GetAuthUrlCommand"/>; OneDrive for Business at the organization's end point), the
	/// user brings back the code shown there, and <see cref="ConfirmCommand"/> has the service change
	/// it for the account's token, which the destination keeps.
	/// </summary>
	public class DestinationSignInModel : ModelBase
	{
		private readonly DesktopChannelHandler _channel;
		private string _code;
		private string _authUrl;

		public DestinationSignInModel(DestinationType destinationType, BaseJobDestintionInfo destination, DesktopChannelHandler channel = null)
		{
			DestinationType = destinationType;
			Destination = destination;
			_channel = channel;
			GetAuthUrlCommand = CommandFactory.Create(p => GetAuthUrl());
			ConfirmCommand = CommandFactory.Create(p => Confirm());
		}

		public DestinationType DestinationType { get; }

		public BaseJobDestintionInfo Destination { get; }

		/// <summary>The code the service's sign-in page showed.</summary>
		public string Code
		{
			get { return _code; }
			set { SetField(ref _code, value); }
		}

		public string AuthUrl
		{
			get { return _authUrl; }
			private set { SetField(ref _authUrl, value); }
		}

		public bool HasEndPoint => Destination is JobDestinationOneDrive4BusinessInfo;

		/// <summary>The organization's end point (OneDrive for Business only).</summary>
		public string EndPoint
		{
			get { return (Destination as JobDestinationOneDrive4BusinessInfo)?.OneDriveForBusinessSettings?.EndPoint; }
			set
			{
				if (Destination is JobDestinationOneDrive4BusinessInfo business)
				{
					(business.OneDriveForBusinessSettings ?? (business.OneDriveForBusinessSettings = new OneDriveForBusinessSettingsInfo())).EndPoint = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>The account's token as the destination keeps it (null: not signed in).</summary>
		public TokenInfo Token
		{
			get
			{
				switch (Destination)
				{
					case JobDestinationDropboxInfo x: return x.Token;
					case JobDestinationGoogleDriveInfo x: return x.GoogleDriveAccessInfo;
					case JobDestinationOneDriveInfo x: return x.OneDriveAccessInfo;
					case JobDestinationOneDrive4BusinessInfo x: return x.OneDrive4BusinessAccessInfo;
					case JobDestinationBoxInfo x: return x.BoxAccessInfo;
					case JobDestinationYandexDiskInfoDto x: return x.YandexDiskAccessInfo;
					default: return null;
				}
			}
			private set
			{
				switch (Destination)
				{
					case JobDestinationDropboxInfo x: x.Token = value; break;
					case JobDestinationGoogleDriveInfo x: x.GoogleDriveAccessInfo = value; break;
					case JobDestinationOneDriveInfo x: x.OneDriveAccessInfo = value; break;
					case JobDestinationOneDrive4BusinessInfo x: x.OneDrive4BusinessAccessInfo = value; break;
					case JobDestinationBoxInfo x: x.BoxAccessInfo = value; break;
					case JobDestinationYandexDiskInfoDto x: x.YandexDiskAccessInfo = value; break;
				}
				OnPropertyChanged();
				OnPropertyChanged(nameof(DisplayName));
			}
		}

		/// <summary>The account signed in to.</summary>
		public string DisplayName => Token?.DislayName;

		public DelegateCommand GetAuthUrlCommand { get; }

		public DelegateCommand ConfirmCommand { get; }

		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		private void GetAuthUrl()
		{
			var type = DestinationType;
			var endPoint = EndPoint;
			AuthUrl = null;
			AuthUrl = Channel.RunF(s => s.GetAuthUrl(type, endPoint)).GetValueOrThrow();
			Code = null;
		}

		private void Confirm()
		{
			var code = Code?.Trim();
			if (string.IsNullOrEmpty(code))
			{
				throw new InvalidOperationException("Enter the code the sign-in page showed.");
			}
			var type = DestinationType;
			var endPoint = EndPoint;
			Token = Channel.RunF(s => s.ConfirmAuthorization(type, code, endPoint)).GetValueOrThrow();
		}
	}
}
