using System;
using Amazon.S3.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	/// <summary>Represents S3 folder information.</summary>
	public class S3FolderInfo : IDestinationFolderInfo
	{
		/// <summary>Initializes a new instance of the <see cref="S3FolderInfo" /> class.</summary>
		/// <param name="key">The key.</param>
		/// <param name="attributes">The attributes.</param>
		public S3FolderInfo(string key, S3FolderAttributes attributes)
		{
			Key = key;
			FolderAttributes = attributes;
		}

		/// <summary>Initializes a new instance of the <see cref="S3FolderInfo" /> class.</summary>
		/// <param name="key">The key.</param>
		/// <param name="response">The response.</param>
		public S3FolderInfo(string key, GetObjectMetadataResponse response)
			: this(key, new S3FolderAttributes(response))
		{
		}

		/// <summary>Initializes a new instance of the <see cref="S3FolderInfo" /> class.</summary>
		/// <param name="s3Object">The S3 object.</param>
		public S3FolderInfo(S3Object s3Object)
			: this(s3Object.Key, new S3FolderAttributes(s3Object))
		{
		}

		#region [ CreateRootFolderInfo  ]

		/// <summary>
		/// Creates the root folder.
		/// </summary>
		/// <returns></returns>
		public static S3FolderInfo CreateRootFolderInfo()
		{
			// The root folder has an empty key, so Path and Name are empty too.
			return new S3FolderInfo(string.Empty, new S3FolderAttributes());
		}

		#endregion

		private string _key;
		private string _path;

		#region Implementation of IDestinationFileItemInfo

		/// <summary>Gets file type.</summary>
		/// <value>The file type.</value>
		public DestinationItemType ItemType
		{
			get { return DestinationItemType.Folder; }
		}

		/// <summary>Gets file path and name.</summary>
		/// <value>The file name.</value>
		public string Name { get; private set; }

		/// <summary>Gets or sets the file attributes.</summary>
		/// <value>The file attributes.</value>
		public IDestinationFolderAttributes FolderAttributes { get; set; }

		/// <summary>Gets s3 key.</summary>
		/// <value>The key.</value>
		public string Key
		{
			get { return _key; }
			private set
			{
				if (_key != value)
				{
					_key = value;
					// Path is the key with leading and trailing separators removed, so "/a/b/"
					// becomes "a/b"; null or empty keys pass through unchanged.
					Path = string.IsNullOrEmpty(_key) ? _key : _key.Trim(S3FileHandler.PathSeparators);
				}
			}
		}

		/// <summary>Gets path.</summary>
		/// <value>The path.</value>
		public string Path
		{
			get { return _path; }
			private set
			{
				if (_path != value)
				{
					_path = value;
					// Name follows Path, so it is the last segment of the trimmed key: "a/b/"
					// gives "b".
					Name = S3FileInfo.GetObjectName(_path);
				}
			}
		}

		/// <summary>
		/// 	<para>Gets item identity as string.</para>
		/// </summary>
		/// <value>The item identity.</value>
		public string Id
		{
			get { return string.Empty; }
		}

		#endregion
		public override string ToString()
		{
			// Null key or path prints as "(null)" so it can be told apart from an empty string.
			return $"[Key: \"{Key ?? "(null)"}\"; Path: \"{Path ?? "(null)"}\"]";
		}
	}
}
