using System;
using Amazon.S3.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	/// <summary>Represents s3 folder attributes.</summary>
	public class S3FolderAttributes : IDestinationFolderAttributes
	{
		/// <summary>Initializes a new instance of the <see cref="S3FolderAttributes" /> class.</summary>
		public S3FolderAttributes()
		{
			
		}

		/// <summary>Initializes a new instance of the <see cref="S3FolderAttributes" /> class.</summary>
		/// <param name="response">The response.</param>
		public S3FolderAttributes(GetObjectMetadataResponse response)
			:this()
		{
			// Storage has no creation time, so both dates come from LastModified in local time; a
			// missing value becomes DateTime.MinValue.
			var dateTime = response.LastModified?.ToLocalTime() ?? DateTime.MinValue;
			CreatedDateTime = dateTime;
			UpdatedDateTime = dateTime;
		}

		/// <summary>Initializes a new instance of the <see cref="S3FolderAttributes" /> class.</summary>
		/// <param name="s3Object">The single s3 object.</param>
		public S3FolderAttributes(S3Object s3Object)
			: this()
		{
			// Same rule as for a metadata response: one local LastModified for both dates,
			// MinValue when absent.
			var dateTime = s3Object.LastModified?.ToLocalTime() ?? DateTime.MinValue;
			CreatedDateTime = dateTime;
			UpdatedDateTime = dateTime;
		}

		#region Implementation of IDestinationFolderAttributes

		/// <summary>Gets or sets created date and time.</summary>
		/// <value>The created date time.</value>
		public DateTime CreatedDateTime { get; set; }

		/// <summary>Gets or sets modified date and time.</summary>
		/// <value>The updated date time.</value>
		public DateTime UpdatedDateTime { get; set; }

		#endregion
	}
}
