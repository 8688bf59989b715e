using System.Collections.Generic;
using Net.Tortevik.Client.Common.Model;
using Newtonsoft.Json;

namespace Net.Tortevik.Client.OneDrive.Business.Model
{
	/// <summary>A listing of items (a folder's files or a search's hits).</summary>
	public class OneDriveFileItemList : IServiceData
	{
		[JsonProperty("data")]
		public List<OneDriveFileItemInfo> Data { get; set; } = new List<OneDriveFileItemInfo>();
	}
}
