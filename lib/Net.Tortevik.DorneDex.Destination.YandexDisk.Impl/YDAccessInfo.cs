using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>
	/// How the destination reaches the Yandex Disk account: the stored token, and SingleToken: when
	/// false (as the service saves it) the stored token is used as long as it has an access token and
	/// is not refused; when true, or then, tokens are asked of the service, which renews them.
	/// </summary>
	public class YDAccessInfo : IDestinationAccessInfo
	{
		[XmlElement("SingleToken")]
		public bool? SingleToken { get; set; }

		[XmlElement("TokenInfo", typeof(YDTokenInfo))]
		public YDTokenInfo TokenInfo { get; set; }

		public object Clone()
		{
			return new YDAccessInfo { SingleToken = SingleToken, TokenInfo = (YDTokenInfo)TokenInfo?.Clone() };
		}
	}
}
