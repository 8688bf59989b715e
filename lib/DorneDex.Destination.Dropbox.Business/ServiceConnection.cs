using RestSharp;

namespace DorneDex.Destination.Dropbox.Business
{
	/// <summary>
	/// What every call of the older request classes shares with the Dropbox core API (version 1):
	/// the version segment of its addresses ("1/metadata/auto/...").
	/// </summary>
	public static class ServiceConnection
	{
		public const string ApiVersion = "1";

		public static Parameter CreateApiVersionParameter()
		{
			return new Parameter("version", ApiVersion, ParameterType.UrlSegment);
		}
	}
}
