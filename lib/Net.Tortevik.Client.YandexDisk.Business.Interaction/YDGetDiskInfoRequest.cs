using System.Net.Http;
using Net.Tortevik.Client.YandexDisk.Business.Model;

namespace Net.Tortevik.Client.YandexDisk.Business.Interaction
{
	/// <summary>Reads the disk's owner and space (GET /v1/disk/).</summary>
	public class YDGetDiskInfoRequest : YDRequest<YDDiskInfo>
	{
		internal override YDDiskInfo Perform(YandexDiskClient client)
		{
			return client.Send(HttpMethod.Get, "/v1/disk/").ToObject<YDDiskInfo>();
		}
	}
}
