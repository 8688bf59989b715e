using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl
{
	/// <summary>The destination's stored settings (type 6); the token is in the access info.</summary>
	public class OneDriveConfiguration : ConfigurationBase
	{
		private readonly object _syncRoot = new object();
		private volatile IDestinationAccessInfo _accessInfo;


		public override short DestinationTypeId => 6;

		public override IDestinationAccessInfo AccessInfo
		{
			get
			{
				// Double-checked creation under the lock, with a volatile field, so concurrent
				// first reads share one empty access info.
				if (_accessInfo == null)
				{
					lock (_syncRoot)
					{
						_accessInfo = _accessInfo ?? new OneDriveAccessInfo();
					}
				}
				return _accessInfo;
			}
			set
			{
				// Values of any other type are ignored. The event is raised only for a different
				// reference, and after null the next read makes a new empty one.
				if ((value == null || value is OneDriveAccessInfo) && !ReferenceEquals(_accessInfo, value))
				{
					_accessInfo = value;
					RaisePropertyChanged(nameof(AccessInfo));
				}
			}
		}

		protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo()
		{
			return new OneDriveConfigurationInfo(this);
		}

		protected override IDestination DoCreateDestination()
		{
			return new OneDriveDestination(this);
		}

		protected override IConfiguration DoCreateInstance()
		{
			return new OneDriveConfiguration();
		}

		protected override void DoCopyTo(IConfiguration value)
		{

		}

		protected override IConfigurationPresenter DoCreateConfigurationPresenter()
		{
			return new OneDriveConfigurationPresenter(this);
		}
	}
}
