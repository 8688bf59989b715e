using System;
using System.Linq;
using Amazon.S3;
using Amazon.S3.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	/// <summary>Represents S3 file information.</summary>
  public class S3FileInfo : IDestinationFileInfo
  {
    /// <summary>Initializes a new instance of the <see cref="S3FileInfo" /> class.</summary>
    /// <param name="key">The key.</param>
    public S3FileInfo(string key)
    {
      // Setting the key also sets Name to the last path segment of the key.
      Key = key;
    }

    /// <summary>Initializes a new instance of the <see cref="S3FileInfo" /> class.</summary>
    /// <param name="key">The key.</param>
    /// <param name="response">The response.</param>
    public S3FileInfo(string key, GetObjectMetadataResponse response)
      : this(key)
    {
      FileAttributes = new S3FileAttributes(response);
      Length = response.ContentLength;
      ETag = response.ETag;
    }

    /// <summary>Initializes a new instance of the <see cref="S3FileInfo" /> class.</summary>
    /// <param name="s3Object">The single s3 object.</param>
    public S3FileInfo(S3Object s3Object)
      : this(s3Object.Key)
    {
      FileAttributes = new S3FileAttributes(s3Object);
      // A listing entry may carry no size; it is then reported as zero length.
      Length = s3Object.Size ?? 0;
      ETag = s3Object.ETag;
    }

		#region Implementation of IDestinationFileInfo

		/// <summary>Gets file type.</summary>
		/// <value>The file type.</value>
		public DestinationItemType ItemType
		{
			get { return DestinationItemType.File; }
		}

		/// <summary>Gets object key.</summary>
		public string Key
		{
			get { return _key; }
			set
			{
				if (_key != value)
				{
					_key = value;
					// Name is only recomputed when the key changes, so it always matches the
					// current key.
					Name = GetObjectName(_key);
				}
			}
		}
		/// <summary>Gets file path and name.</summary>
		/// <value>The file name.</value>
		public string Name { get; private set; }

		/// <summary>Gets or sets the file attributes.</summary>
		/// <value>The file attributes.</value>
		public IDestinationFileAttributes FileAttributes { get; set; }

		public long Length { get; set; }

		public string ETag { get; set; }

		/// <summary>
		/// 	<para>Gets item identity as string.</para>
		/// </summary>
		/// <value>The item identity.</value>
		public string Id
		{
			// Items have no separate identity here; callers get an empty string, never null.
			get { return string.Empty; }
		}

		#endregion

		private string _key;

		#region S3 specific

		public static string GetObjectName(string key)
    {
      if (!string.IsNullOrEmpty(key))
      {
        // Empty segments are dropped, so a trailing separator does not yield an empty name: "a/b/"
        // gives "b". A key made only of separators gives null.
        return key.Split(S3FileHandler.PathSeparators, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
      }
      // Null and empty keys both give an empty name.
      return string.Empty;
    }

    #endregion
  }
}
