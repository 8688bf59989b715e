using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>
	/// How the destination reaches the Box account: the stored token, and SingleToken: when true
	/// (as the service saves it) tokens are asked of the service, which renews them; otherwise the
	/// stored token is used as long as it has an access token.
	/// </summary>
	public class BoxAccessInfo : IDestinationAccessInfo
	{
		[XmlElement("SingleToken")]
		public bool? SingleToken { get; set; }

		[XmlElement("TokenInfo", typeof(BoxTokenInfo))]
		public BoxTokenInfo TokenInfo { get; set; }

		public object Clone()
		{
			return new BoxAccessInfo { SingleToken = SingleToken, TokenInfo = (BoxTokenInfo)TokenInfo?.Clone() };
		}
	}
}
