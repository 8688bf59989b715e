/*
 * Holds per-job settings for an S3-compatible destination: the path, upload concurrency and two
 * timeouts. Each setter raises a property-changed event only when the stored value differs, and
 * the numeric getters fall back to defaults when nothing is stored. The timeout defaults are read
 * from the product's custom timeout settings on every access, so a settings change is picked up
 * without recreating this object.
 */
using System;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Tools.Timeouts;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible
{
	/// <summary>Represents destination info.</summary>
	public class S3CompatibleJobDestinationInfo : JobDestinationInfoBase, IS3JobDestination
	{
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
		[XmlDefaultValue(DefaultMaxConcurrentUploads)]
		public byte MaxConcurrentUploads
		{
			// Unset means 4; setting 4 on an unset field still stores it and raises the event,
			// since null differs from 4.
			get { return _maxConcurrentUploads ?? DefaultMaxConcurrentUploads; }
			set
			{
				if (_maxConcurrentUploads != value)
				{
					_maxConcurrentUploads = value;
					RaisePropertyChanged("MaxConcurrentUploads");
				}
			}
		}

		/// <summary>The default value for the maximum concurrent uploads.</summary>
		public new const byte DefaultMaxConcurrentUploads = 4;

		#endregion

		#region [ Timeout ]

		private int? _timeout;

		/// <summary>The timeout.</summary>
		/// <value>The timeout.</value>
		[XmlAttribute("Timeout")]
		[XmlDefaultValue("DefaultTimeout", SourceType = typeof(S3JobDestinationInfo))]
		public int Timeout
		{
			// A stored 0 is kept as 0; only an unset value falls back to DefaultTimeout.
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
				string key = CustomTimeoutsHelper.CombineNodes("TimeoutConfiguration", "Destination", "S3", "Timeout");
				int value;
				// Builds a new helper on the settings path on every call and looks up the combined
				// key; a missing entry yields 0.
				if (!new CustomTimeoutsHelper(global::Net.Tortevik.DorneDex.Provider.Context.ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath()).TryGet(key, out value))
				{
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
			// Only a stored positive value is used; null, 0 or a negative number falls back to the
			// default, so a stored -5 returns DefaultReadWriteTimeout.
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
					// Fallback when the key is absent: one hour, which is 3600 seconds.
					value = (int)TimeSpan.FromHours(1).TotalSeconds;
				}

				return value;
			}
		}

		#endregion
	}
}
