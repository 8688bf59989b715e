using System.Collections.Generic;
using Net.Tortevik.Client.Common.Model;
using Newtonsoft.Json;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Model
{
	/// <summary>A page of a folder's children; NextLink leads to the next page.</summary>
	public class DriveItemList : IServiceData
	{
		[JsonProperty("value")]
		public List<DriveFileItemInfo> Value { get; set; } = new List<DriveFileItemInfo>();

		[JsonProperty("@odata.nextLink")]
		public string NextLink { get; set; }
	}
}
