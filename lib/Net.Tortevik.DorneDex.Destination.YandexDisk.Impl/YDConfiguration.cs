using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>The Yandex Disk destination (type 11): everything it needs is in its access info.</summary>
	public class YDConfiguration : ConfigurationBase
	{
		private readonly object _syncRoot = new object();
		private volatile IDestinationAccessInfo _accessInfo;

		public override short DestinationTypeId => 11;

		/// <summary>Never null: an empty YDAccessInfo is made on first read, for the stored one to be read into.</summary>
		public override IDestinationAccessInfo AccessInfo
		{
			get
			{
				if (_accessInfo == null)
				{
					lock (_syncRoot)
					{
						_accessInfo = _accessInfo ?? new YDAccessInfo();
					}
				}
				return _accessInfo;
			}
			set
			{
				if (!ReferenceEquals(_accessInfo, value))
				{
					_accessInfo = value;
					RaisePropertyChanged(nameof(AccessInfo));
				}
			}
		}

		protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo() => new YDConfigurationInfo(this);

		protected override IDestination DoCreateDestination() => new YDDestination(this);

		protected override IConfiguration DoCreateInstance() => new YDConfiguration();

		protected override void DoCopyTo(IConfiguration value)
		{
		}

		protected override IConfigurationPresenter DoCreateConfigurationPresenter() => new YDConfigurationPresenter(this);
	}
}
