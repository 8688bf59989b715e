using System;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Tools.Timeouts;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	/// <summary>Represents destination info.</summary>
	public class S3JobDestinationInfo : JobDestinationInfoBase, IS3JobDestination
	{
		/// <summary>Initializes a new instance of the <see cref="S3JobDestinationInfo" /> class.</summary>
		public S3JobDestinationInfo()
		{
		}

		#region [ Path ]

		private string _path;

		/// <summary>Gets or sets the path.</summary>
		/// <value>The path.</value>
		[XmlAttribute("Path")]
		public override string Path
		{
			get { return _path; }
			set
			{
				if (_path != value)
				{
					_path = value;
					RaisePropertyChanged("Path");
				}
			}
		}

		#endregion

		#region [ MaxConcurrentUploads ]

		private byte? _maxConcurrentUploads;

		/// <summary>Gets or sets the maximum concurrent uploads.</summary>
		/// <value>The maximum concurrent uploads.</value>
		[XmlAttribute("MaxConcurrentUploads")]
		public byte? MaxConcurrentUploads
		{
			get { return _maxConcurrentUploads; }
			set
			{
				// Compared as int? so null and each byte value are told apart, and the event fires
				// only on a real change.
				if ((int?)_maxConcurrentUploads != (int?)value)
				{
					_maxConcurrentUploads = value;
					RaisePropertyChanged("MaxConcurrentUploads");
				}
			}
		}

		/// <summary>Gets a value indicating whether aws client support concurrent chunk uploading.</summary>
		/// <value><c>true</c> if support concurrent upload; otherwise, <c>false</c>.</value>
		public bool SupportConcurentUpload
		{
			// This destination always reports concurrent chunk upload as supported.
			get { return true; }
		}

		/// <summary>The default value for the maximum concurrent uploads.</summary>
		public const byte DefaultMaxConcurrentUploads = 4;

		#endregion

		#region [ ChunkSize ]

		private int? _chunkSize;

		/// <summary>Gets or sets the size of the chunk.</summary>
		/// <value>The size of the chunk.</value>
		[XmlAttribute("ChunkSize")]
		[Obsolete("Please calculate.", true)]
		public int? ChunkSize
		{
			get { return _chunkSize; }
			set
			{
				if (_chunkSize != value)
				{
					_chunkSize = value;
					RaisePropertyChanged("ChunkSize");
				}
			}
		}

		/// <summary>The default size of the chunk.</summary>
		public const int DefaultChunkSize = 16 * 1024 * 1024;
		#endregion
								
		#region [ UseSsl ]

		private bool _useSsl;

		/// <summary>Gets or sets a value indicating whether [use SSL].</summary>
		/// <value><c>true</c> if [use SSL]; otherwise, <c>false</c>.</value>
		[XmlAttribute("UseSsl")]
		public bool UseSsl
		{
			get { return _useSsl; }
			set
			{
				if (_useSsl != value)
				{
					_useSsl = value;
					RaisePropertyChanged("UseSsl");
				}
			}
		}

		/// <summary>The default value for Ssl Use.</summary>
		public const bool DefaultUseSsl = true;

		#endregion
		#region [ Timeout ]

		private int? _timeout;

		/// <summary>The timeout.</summary>
		/// <value>The timeout.</value>
		[XmlAttribute("Timeout")]
		[XmlDefaultValue("DefaultTimeout", SourceType = typeof(S3JobDestinationInfo))]
		public int Timeout
		{
			// An unset timeout reads as DefaultTimeout, which is looked up again on each read.
			get { return _timeout ?? DefaultTimeout; }
			set
			{
				if (_timeout != value)
				{
					_timeout = value;
					RaisePropertyChanged("Timeout");
				}
			}
		}

		/// <summary>Gets the default timeout.</summary>
		/// <value>The default timeout.</value>
		public static int DefaultTimeout
		{
			get
			{
				// Looked up in the product settings under
				// TimeoutConfiguration/Destination/S3/Timeout.
				string key = CustomTimeoutsHelper.CombineNodes("TimeoutConfiguration", "Destination", "S3", "Timeout");
				int value;
				if (!new CustomTimeoutsHelper(global::Net.Tortevik.DorneDex.Provider.Context.ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath()).TryGet(key, out value))
				{
					// When the setting is missing the default is zero.
					value = 0;
				}

				return value;
			}
		}

		#endregion
		#region [ ReadWriteTimeout ]

		private int? _readWriteTimeout;

		/// <summary>Gets or sets the read write timeout.</summary>
		/// <value>The read write timeout.</value>
		[XmlAttribute("ReadWriteTimeout")]
		[XmlDefaultValue("DefaultReadWriteTimeout", SourceType = typeof(S3JobDestinationInfo))]
		public int ReadWriteTimeout
		{
			// Null, zero and negative values all fall back to DefaultReadWriteTimeout, so the
			// getter never returns a non-positive stored value.
			get { return _readWriteTimeout.HasValue && _readWriteTimeout > 0 ? _readWriteTimeout.Value : DefaultReadWriteTimeout; }
			set
			{
				if (_readWriteTimeout != value)
				{
					_readWriteTimeout = value;
					RaisePropertyChanged("ReadWriteTimeout");
				}
			}
		}

		/// <summary>Gets the default read-write timeout in seconds.</summary>
		/// <value>The default read write timeout.</value>
		public static int DefaultReadWriteTimeout
		{
			get
			{
				string key = CustomTimeoutsHelper.CombineNodes("TimeoutConfiguration", "Destination", "S3", "ReadWriteTimeout");

				int value;
				if (!new CustomTimeoutsHelper(global::Net.Tortevik.DorneDex.Provider.Context.ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath()).TryGet(key, out value))
				{
					// Without a setting the default is one hour, 3600 seconds.
					value = (int)TimeSpan.FromHours(1).TotalSeconds;
				}

				return value;
			}
		}

		#endregion
	}
}
