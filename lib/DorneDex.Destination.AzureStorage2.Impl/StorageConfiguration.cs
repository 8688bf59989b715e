using System;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.PRINORA.Defs.Lic;

namespace DorneDex.Destination.AzureStorage2.Impl
{
	/// <summary>
	/// The settings of an Azure Storage destination (type 8): the blob container and, when
	/// <see cref="UseCustomEndpointSuffix"/> is set, the endpoint suffix of another Azure cloud
	/// (e.g. "core.chinacloudapi.cn") or the full address of the blob service
	/// (e.g. "http://127.0.0.1:10000" for an emulator, the account name being added as its path).
	/// </summary>
	public class StorageConfiguration : ConfigurationBase
	{
		public const string DefaultEndpointSuffix = "core.windows.net";

		private IDestinationAccessInfo _accessInfo;
		private string _containerName;
		private bool _useCustomEndpointSuffix;
		private string _customEndpointSuffix;

		public StorageConfiguration()
		{
		}

		public StorageConfiguration(string containerName, bool useCustomEndpointSuffix, string customEndpointSuffix)
		{
			_containerName = containerName;
			_useCustomEndpointSuffix = useCustomEndpointSuffix;
			_customEndpointSuffix = customEndpointSuffix;
		}

		public override short DestinationTypeId => (short)DestinationType.AzureStorage;

		public override IDestinationAccessInfo AccessInfo
		{
			get { return _accessInfo ?? (_accessInfo = new StorageAccessInfo()); }
			set
			{
				if (!ReferenceEquals(_accessInfo, value))
				{
					_accessInfo = value;
					RaisePropertyChanged(nameof(AccessInfo));
				}
			}
		}

		[XmlAttribute("ContainerName")]
		public string ContainerName
		{
			get { return _containerName; }
			set
			{
				if (_containerName != value)
				{
					_containerName = value;
					RaisePropertyChanged(nameof(ContainerName));
				}
			}
		}

		[XmlAttribute("UseCustomEndpointSuffix")]
		public bool UseCustomEndpointSuffix
		{
			get { return _useCustomEndpointSuffix; }
			set
			{
				if (_useCustomEndpointSuffix != value)
				{
					_useCustomEndpointSuffix = value;
					RaisePropertyChanged(nameof(UseCustomEndpointSuffix));
				}
			}
		}

		[XmlAttribute("CustomEndpointSuffix")]
		public string CustomEndpointSuffix
		{
			get { return _customEndpointSuffix; }
			set
			{
				if (_customEndpointSuffix != value)
				{
					_customEndpointSuffix = value;
					RaisePropertyChanged(nameof(CustomEndpointSuffix));
				}
			}
		}

		/// <summary>
		/// The storage connection string of these settings: the account's keys, and the endpoint
		/// suffix, or the blob service's address when the custom suffix is one (has "://").
		/// </summary>
		public string GetConnectionString()
		{
			var access = AccessInfo as StorageAccessInfo ?? new StorageAccessInfo();
			var suffix = UseCustomEndpointSuffix && !string.IsNullOrWhiteSpace(CustomEndpointSuffix)
				? CustomEndpointSuffix.Trim()
				: DefaultEndpointSuffix;
			if (suffix.Contains("://"))
			{
				var blobEndpoint = new Uri(suffix.TrimEnd('/') + "/" + access.AccountName);
				return $"DefaultEndpointsProtocol={blobEndpoint.Scheme};AccountName={access.AccountName};AccountKey={access.AccountKey};BlobEndpoint={blobEndpoint.AbsoluteUri};";
			}
			return $"DefaultEndpointsProtocol=https;AccountName={access.AccountName};AccountKey={access.AccountKey};EndpointSuffix={suffix};";
		}

		protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo()
		{
			return new StorageConfigurationInfo(this);
		}

		protected override IDestination DoCreateDestination()
		{
			return new StorageDestination(this);
		}

		protected override IConfiguration DoCreateInstance()
		{
			return new StorageConfiguration { Id = Id, Name = Name };
		}

		protected override void DoCopyTo(IConfiguration value)
		{
			if (value is StorageConfiguration target)
			{
				target.ContainerName = ContainerName;
				target.UseCustomEndpointSuffix = UseCustomEndpointSuffix;
				target.CustomEndpointSuffix = CustomEndpointSuffix;
			}
		}

		protected override IConfigurationPresenter DoCreateConfigurationPresenter()
		{
			return new StorageConfigurationPresenter(this);
		}
	}
}
