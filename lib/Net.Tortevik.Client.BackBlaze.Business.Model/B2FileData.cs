using System;
using Net.Tortevik.Client.BackBlaze.Business.Defs;
using Newtonsoft.Json;

namespace Net.Tortevik.Client.BackBlaze.Business.Model
{
	/// <summary>A stored file (or folder entry) as the service describes it.</summary>
	public class B2FileData : IB2FileMinInfo
	{
		[JsonProperty("fileId")]
		public string FileId { get; set; }

		[JsonProperty("fileName")]
		public string FileName { get; set; }

		[JsonProperty("contentLength")]
		public long Length { get; set; }

		[JsonProperty("contentSha1")]
		public string ContentSha1 { get; set; }

		[JsonProperty("action")]
		public string Action { get; set; }

		/// <summary>Milliseconds since 1970-01-01 UTC.</summary>
		[JsonProperty("uploadTimestamp")]
		public long UploadTimestamp { get; set; }

		[JsonIgnore]
		public bool IsFile => Action == null || Action == ServiceDefs.FileAction.Upload;

		[JsonIgnore]
		public bool IsFolder => Action == ServiceDefs.FileAction.Folder;

		public string GetCheckSumm()
		{
			// Large files carry "none"; an unverified upload prefixes "unverified:".
			if (string.IsNullOrEmpty(ContentSha1) || ContentSha1 == "none")
			{
				return null;
			}
			const string unverified = "unverified:";
			// Example: "unverified:abc" gives "abc". The ordinal match does not depend on culture.
			return ContentSha1.StartsWith(unverified, StringComparison.Ordinal) ? ContentSha1.Substring(unverified.Length) : ContentSha1;
		}

		public DateTime GetUploadedAt()
		{
			// Example: a stamp of 86400000 gives one day after the epoch, in UTC.
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(UploadTimestamp);
		}

		public override string ToString()
		{
			return FileName;
		}
	}
}
