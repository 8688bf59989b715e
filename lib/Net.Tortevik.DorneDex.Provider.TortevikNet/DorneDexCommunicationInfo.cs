using Net.Tortevik.DorneDex.Provider.Business;

namespace Net.Tortevik.DorneDex.Provider.TortevikNet
{
	/// <summary>
	/// Local addresses net.pipe://localhost/Tortevik/net/DorneDex/NAME/Net.Tortevik.DorneDex.NAME
	/// (the segments may be changed by the settings ProducerUriSegmentName and ProductUriSegmentName,
	/// e.g. to run a second service on the same machine).
	/// </summary>
	public class DorneDexCommunicationInfo : CommunicationInfoBase
	{
		private readonly ProviderSettings _settings;

		public DorneDexCommunicationInfo(ProductProvider productProvider)
			: base(productProvider)
		{
			_settings = productProvider.Settings;
		}

		public override string ProducerUriSegmentName
		{
			get { return _settings.Get(nameof(ProducerUriSegmentName), "Tortevik"); }
		}

		public override string ProductUriSegmentName
		{
			get { return _settings.Get(nameof(ProductUriSegmentName), "DorneDex"); }
		}
	}
}
