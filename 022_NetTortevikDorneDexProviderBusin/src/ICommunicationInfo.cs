/*
 * Contract for the named-pipe addressing of a product's services. For each service it exposes a
 * location, an endpoint name and an address that combines them. It also exposes the producer and
 * product segment names the values come from. CommunicationInfoBase implements it by deriving
 * every value from those two segments.
 */
namespace Net.Tortevik.DorneDex.Provider.Business
{
	public interface ICommunicationInfo
	{
		IProductProvider ProductProvider { get; }

		string ProducerUriSegmentName { get; }

		string ProductUriSegmentName { get; }

		/// <summary>
		/// Each service follows the same Location, Endpoint and Address triple; in the base class,
		/// Address is Location + "/" + Endpoint.
		/// </summary>
		string ConfigurationServiceLocation { get; }

		string ConfigurationServiceEndpoint { get; }

		string ConfigurationServiceAddress { get; }

		string AccountContentServiceLocation { get; }

		string AccountContentServiceEndpoint { get; }

		string AccountContentServiceAddress { get; }

		string ClientContentServiceLocation { get; }

		string ClientContentServiceEndpoint { get; }

		string ClientContentServiceAddress { get; }

		string ClientTraceServiceLocation { get; }

		string ClientTraceServiceEndpoint { get; }

		string ClientTraceServiceAddress { get; }

		string TraceServiceLocation { get; }

		string TraceServiceEndpoint { get; }

		string TraceServiceAddress { get; }

		string DownloadTraceServiceLocation { get; }

		string DownloadTraceServiceEndpoint { get; }

		string DownloadTraceServiceAddress { get; }

		string BackupLogServiceLocation { get; }

		string BackupLogServiceEndpoint { get; }

		string BackupLogServiceAddress { get; }

		string RestoreTraceServiceLocation { get; }

		string RestoreTraceServiceEndpoint { get; }

		string RestoreTraceServiceAddress { get; }

		string OAuth2SourceServiceLocation { get; }

		string OAuth2SourceServiceEndpoint { get; }

		string OAuth2SourceServiceAddress { get; }

		string ServiceProcessLocation { get; }

		string ServiceProcessEndpoint { get; }

		string ServiceProcessAddress { get; }

		string DesktopChannelLocation { get; }

		/// <summary>
		/// Spelled EndPoint, unlike every other endpoint member; implementations must use this
		/// exact name.
		/// </summary>
		string DesktopChannelEndPoint { get; }

		string DesktopChannelAddress { get; }
	}
}
