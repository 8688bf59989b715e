using System.Collections.Generic;
using Amazon.S3;
using Amazon.S3.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	/// <summary>
	/// Shared state for one multipart upload of a local file; SyncParts is the lock object guarding
	/// the UploadResponses list.
	/// </summary>
	internal struct MultipartUploadInfo
	{
		/// <summary>The destination</summary>
		public S3Destination Destination;
		/// <summary>The local file</summary>
		public LocalFileInfo LocalFile;
		/// <summary>The sync parts</summary>
		public object SyncParts;
		/// <summary>The upload responses</summary>
		public List<PartETag> UploadResponses;
		/// <summary>The client</summary>
		public IAmazonS3 Client;
	}
}
