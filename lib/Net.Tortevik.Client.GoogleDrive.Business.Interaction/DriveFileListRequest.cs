using System;
using System.Text;
using Net.Tortevik.Client.GoogleDrive.Business.Model;

namespace Net.Tortevik.Client.GoogleDrive.Business.Interaction
{
	/// <summary>
	/// One page of the items that match a search query (files.list, the v2 query language:
	/// "title = 'x' and 'ID' in parents and trashed = false"); PageToken asks for a next page.
	/// </summary>
	public class DriveFileListRequest : DriveRequest<DriveFileListInfo>
	{
		public string Query { get; set; }

		public string PageToken { get; set; }

		/// <summary>How many items a page holds at most (the API's maxResults).</summary>
		public int MaxResults { get; set; } = 1000;

		protected internal override DriveFileListInfo Run(DriveClient client)
		{
			var address = new StringBuilder("drive/v2/files?maxResults=").Append(MaxResults);
			if (!string.IsNullOrEmpty(Query)) address.Append("&q=").Append(Uri.EscapeDataString(Query));
			if (!string.IsNullOrEmpty(PageToken)) address.Append("&pageToken=").Append(Uri.EscapeDataString(PageToken));
			using (var response = client.Send(() => client.CreateRequest("GET", address.ToString())))
			{
				return DriveClient.Read<DriveFileListInfo>(response);
			}
		}

		public override string ToString()
		{
			return $"GET files?q={Query}&pageToken={PageToken}";
		}
	}
}
