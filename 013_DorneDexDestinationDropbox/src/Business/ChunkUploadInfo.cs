/*
 * Holds the upload id, byte offset and expiry time read from a chunked-upload response.
 */
using System;
using RestSharp.Deserializers;
using FenbeVex.NetFx.Serialization;

namespace DorneDex.Destination.Dropbox.Business
{
	internal class ChunkUploadInfo : ResponseData
	{
		[XmlName("upload_id")]
		public string UploadId { get; set; }

		[XmlName("offset")]
		[DeserializeAs(Content = true)]
		public long Offset { get; set; }

		[XmlName("expires")]
		public DateTime Expires { get; set; }
	}
}
