using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>The Box destination (type 7): everything it needs is in its access info.</summary>
	public class BoxConfiguration : ConfigurationBase
	{
		private readonly object _syncRoot = new object();
		private volatile IDestinationAccessInfo _accessInfo;

		public override short DestinationTypeId => 7;

		/// <summary>Never null: an empty BoxAccessInfo is made on first read, for the stored one to be read into.</summary>
		public override IDestinationAccessInfo AccessInfo
		{
			get
			{
				if (_accessInfo == null)
				{
					lock (_syncRoot)
					{
						_accessInfo = _accessInfo ?? new BoxAccessInfo();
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

		protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo() => new BoxConfigurationInfo(this);

		protected override IDestination DoCreateDestination() => new BoxDestination(this);

		protected override IConfiguration DoCreateInstance() => new BoxConfiguration();

		protected override void DoCopyTo(IConfiguration value)
		{
		}

		protected override IConfigurationPresenter DoCreateConfigurationPresenter() => new BoxConfigurationPresenter(this);
	}
}
