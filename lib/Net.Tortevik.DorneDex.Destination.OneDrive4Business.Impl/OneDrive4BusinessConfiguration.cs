using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl
{
	/// <summary>The destination's stored settings (type 9); the token is in the access info.</summary>
	public class OneDrive4BusinessConfiguration : ConfigurationBase
	{
		private readonly object _syncRoot = new object();
		private volatile IDestinationAccessInfo _accessInfo;
		private string _endPoint;

		/// <summary>The OneDrive for Business site, e.g. https://contoso-my.sharepoint.com.</summary>
		[XmlAttribute("EndPoint")]
		public string EndPoint
		{
			get => _endPoint;
			set
			{
				// The event is raised only when the value changes. Setting the same string again
				// does nothing.
				if (_endPoint != value)
				{
					_endPoint = value;
					RaisePropertyChanged(nameof(EndPoint));
				}
			}
		}

		public override short DestinationTypeId => 9;

		public override IDestinationAccessInfo AccessInfo
		{
			get
			{
				if (_accessInfo == null)
				{
					lock (_syncRoot)
					{
						// The lock and volatile field make concurrent first reads share one
						// instance.
						_accessInfo = _accessInfo ?? new OneDrive4BusinessAccessInfo();
					}
				}
				return _accessInfo;
			}
			set
			{
				// Values of any other type are ignored. After null, the next read creates a new
				// empty access info.
				if ((value == null || value is OneDrive4BusinessAccessInfo) && !ReferenceEquals(_accessInfo, value))
				{
					_accessInfo = value;
					RaisePropertyChanged(nameof(AccessInfo));
				}
			}
		}

		protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo()
		{
			return new OneDrive4BusinessConfigurationInfo(this);
		}

		protected override IDestination DoCreateDestination()
		{
			return new OneDrive4BusinessDestination(this);
		}

		protected override IConfiguration DoCreateInstance()
		{
			return new OneDrive4BusinessConfiguration();
		}

		protected override void DoCopyTo(IConfiguration value)
		{
			// Only EndPoint is copied, and only into a configuration of this same type.
			if (value is OneDrive4BusinessConfiguration copy)
			{
				copy.EndPoint = EndPoint;
			}
		}

		protected override IConfigurationPresenter DoCreateConfigurationPresenter()
		{
			return new OneDrive4BusinessConfigurationPresenter(this);
		}
	}
}
