using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OneDrive.Business;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl
{
	/// <summary>
	/// What the destination stores to reach the drive: the OAuth token, which service issued it
	/// (ApiType, which also picks the API the destination talks to) and whether the stored token is
	/// only a seed, every token coming from the service's token source (SingleToken).
	/// </summary>
	public class OneDrive4BusinessAccessInfo : IDestinationAccessInfo, IGraphToken, INotifyPropertyChanged, ICloneable
	{
		private TokenInfo _tokenInfo;
		private bool _singleToken;
		private OneDriveForBusinessServiceType _apiType;

		public OneDrive4BusinessAccessInfo()
		{
		}

		public OneDrive4BusinessAccessInfo(TokenInfo tokenInfo)
		{
			_tokenInfo = tokenInfo;
		}

		[XmlElement("TokenInfo")]
		public TokenInfo TokenInfo
		{
			get => _tokenInfo;
			set
			{
				if (!ReferenceEquals(_tokenInfo, value))
				{
					_tokenInfo = value;
					RaisePropertyChanged(nameof(TokenInfo));
				}
			}
		}

		[XmlAttribute("SingleToken")]
		public bool SingleToken
		{
			get => _singleToken;
			set
			{
				if (_singleToken != value)
				{
					_singleToken = value;
					RaisePropertyChanged(nameof(SingleToken));
				}
			}
		}

		[XmlAttribute("ApiType")]
		public OneDriveForBusinessServiceType ApiType
		{
			get => _apiType;
			set
			{
				if (_apiType != value)
				{
					_apiType = value;
					RaisePropertyChanged(nameof(ApiType));
				}
			}
		}

		/// <summary>The API the destination talks to: the older one (the default type) or Microsoft Graph.</summary>
		[XmlIgnore]
		public bool UsesGraph => ApiType != OneDriveForBusinessServiceType.Live;

		string IGraphToken.AccessToken => TokenInfo?.IsValid == true ? TokenInfo.AccessToken : null;

		void IGraphToken.Revoke()
		{
			if (TokenInfo != null)
			{
				TokenInfo.AccessToken = null;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public object Clone()
		{
			return new OneDrive4BusinessAccessInfo(TokenInfo?.Clone() as TokenInfo) { SingleToken = SingleToken, ApiType = ApiType };
		}

		public override string ToString()
		{
			return $"ApiType: {ApiType}; SingleToken: {SingleToken}; TokenInfo: {TokenInfo}";
		}
	}
}
