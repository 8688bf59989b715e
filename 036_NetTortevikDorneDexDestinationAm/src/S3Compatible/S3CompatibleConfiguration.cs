using System;
using System.Linq;
using System.Xml.Serialization;
using Amazon.S3;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.PRINORA.Defs;
using Net.Tortevik.PRINORA.Defs.Lic;
using Net.Tortevik.PRINORA.Defs.Destination.S3Compatible;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible
{
	public class S3CompatibleConfiguration : ConfigurationBase, IS3Configuration
	{
		private readonly object _syncRoot;

		/// <summary>Initializes a new instance of the <see cref="S3CompatibleConfiguration" /> class.</summary>
		public S3CompatibleConfiguration()
		{
			_syncRoot = new object();
			// Currently does nothing.
			InitializeInstance(this);
		}

		private static void InitializeInstance(S3CompatibleConfiguration configuration)
		{
		}

		/// <summary>Gets destination type id.</summary>
		/// <value>The destination type id.</value>
		public override short DestinationTypeId
		{
			get
			{
				return (short)DestinationType.S3Compatible;
			}
		}

		private volatile IDestinationAccessInfo _accessInfo;

		/// <summary>Gets or sets destination access parameters.</summary>
		/// <value>The access info.</value>
		public override IDestinationAccessInfo AccessInfo
		{
			get
			{
				// Double-checked creation; the field is volatile so other threads see a fully
				// built S3AccessInfo.
				if (_accessInfo == null)
				{
					lock (_syncRoot)
					{
						if (_accessInfo == null)
						{
							_accessInfo = new S3AccessInfo();
						}
					}
				}

				return _accessInfo;
			}

			set
			{
				// Compares references, so an equal but distinct object still replaces the current
				// one and raises the event.
				if (!ReferenceEquals(_accessInfo, value))
				{
					_accessInfo = value;
					RaisePropertyChanged("AccessInfo");
				}
			}
		}

		protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo()
		{
			return new S3CompatibleConfigurationInfo(this);
		}

		/// <summary>Creates the destination.</summary>
		/// <returns></returns>
		protected override IDestination DoCreateDestination()
		{
			return new S3Destination(this);
		}

		/// <summary>Creates the instance of the same type.</summary>
		/// <returns>The new configuration.</returns>
		protected override IConfiguration DoCreateInstance()
		{
			return new S3CompatibleConfiguration();
		}

		protected override void DoCopyTo(IConfiguration value)
		{
			// An S3Configuration target gets only BucketName; an S3CompatibleConfiguration target
			// gets the stored S3-compatible settings; other targets get nothing.
			var s3c = value as S3CompatibleConfiguration;

			if (s3c != null)
			{
				s3c.PresetType = _presetType;
				s3c.BucketName = _bucketName;
				s3c.EndPoint = _endPoint;
				s3c.SignatureVersion = _signatureVersion;
				s3c.AddressingMode = _addressingMode;
				s3c.AuthenticationRegion = _authenticationRegion;
				s3c.SupportConcurrentUpload = _supportConcurrentUpload;
				s3c.DisableUploadPayloadSigning = _disableUploadPayloadSigning;
			}

			var s3d = value as S3Configuration;

			if (s3d != null)
			{
				s3d.BucketName = BucketName;
			}
		}

		#region [  MaxConcurrentUploads ]

		private byte? _maxConcurrentUploads;

		/// <summary>Gets or sets the maximum concurrent uploads.</summary>
		/// <value>The maximum concurrent uploads.</value>
		[XmlAttribute("MaxConcurrentUploads")]
		[Obsolete("Use S3CompatibleJobDestinationInfo", true)]
		public byte? MaxConcurrentUploads
		{
			get { return _maxConcurrentUploads; }
			set
			{
				if ((int?)_maxConcurrentUploads != (int?)value)
				{
					_maxConcurrentUploads = value;
					RaisePropertyChanged("MaxConcurrentUploads");
				}
			}
		}

		#endregion

		#region [  SupportConcurrentUpload ]

		private bool _supportConcurrentUpload;

		/// <summary>Gets a value indicating whether destination support concurrent chunk uploading.</summary>
		/// <value><c>true</c> if support concurrent upload; otherwise, <c>false</c>.</value>
		[XmlAttribute("SupportConcurrentUpload")]
		public bool SupportConcurrentUpload
		{
			// A preset's AllowMultipartUpload wins over the stored value.
			get { return PresetData?.AllowMultipartUpload ?? _supportConcurrentUpload; }
			set
			{
				if (_supportConcurrentUpload != value)
				{
					_supportConcurrentUpload = value;
					RaisePropertyChanged("SupportConcurrentUpload");
				}
			}
		}

		#endregion

		#region [ PresetType ]

		private S3PresetType _presetType;

		/// <summary>Gets or sets preset type.</summary>
		/// <value>The type of the preset.</value>
		[XmlAttribute("PresetType")]
		public S3PresetType PresetType
		{
			get { return _presetType; }
			set
			{
				if (_presetType != value)
				{
					_presetType = value;
					RaisePropertyChanged("PresetType");
				}
			}
		}

		/// <summary>Gets preset.</summary>
		/// <value>The preset.	</value>
		private IS3PresetData PresetData => S3PresetFactory.GetPreset(PresetType);

		#endregion

		#region [ EndPoint		     ]

		private string _endPoint;

		/// <summary>Gets or sets end point.</summary>
		/// <value>The end point.</value>
		[XmlAttribute("EndPoint")]
		public string EndPoint
		{
			get
			{
				// Order: a fixed preset endpoint, then the stored value, then the first of the
				// preset's endpoints.
				return PresetData?.EndPoint ?? _endPoint ?? PresetData?.EndPoints?.FirstOrDefault().EndPoint;
			}

			set
			{
				if (_endPoint != value)
				{
					_endPoint = value;
					RaisePropertyChanged("EndPoint");
				}
			}
		}
		#endregion

		#region [ SignatureVersion	     ]

		private string _signatureVersion;

		/// <summary>
		/// The serialization default is the literal "4", the same value as this constant.
		/// </summary>
		internal const string DefaultSignatureVersion = "4";

		/// <summary>Gets or sets signature version.</summary>
		/// <value>The signature version.</value>
		[XmlAttribute("SignatureVersion")]
		[XmlDefaultValue("4")]
		public string SignatureVersion
		{
			// The preset's version wins; without a preset the stored value may be null.
			get { return PresetData?.SignatureVersion ?? _signatureVersion; }
			set
			{
				if (_signatureVersion != value)
				{
					_signatureVersion = value;
					RaisePropertyChanged("SignatureVersion");
				}
			}
		}

		#endregion

		#region [ DisableUploadPayloadSigning	     ]

		private bool _disableUploadPayloadSigning;

		/// <summary>Gets or sets a value indicating whether [disable upload payload signing].</summary>
		/// <value>
		/// <c>true</c> if [disable upload payload signing]; otherwise, <c>false</c>.</value>
		[XmlAttribute("DisableUploadPayloadSigning")]
		public bool DisableUploadPayloadSigning
		{
			// A preset value overrides the stored flag whenever it is present.
			get { return PresetData?.DisableUploadPayloadSigning ?? _disableUploadPayloadSigning; }
			set
			{
				if (_disableUploadPayloadSigning != value)
				{
					_disableUploadPayloadSigning = value;
					RaisePropertyChanged("DisableUploadPayloadSigning");
				}
			}
		}

		#endregion

		#region [ AddressingMode	     ]

		private S3AddressingMode _addressingMode;

		/// <summary>Gets or sets addresing mode.</summary>
		/// <value>The addressing mode.</value>
		[XmlAttribute("AddressingMode")]
		public S3AddressingMode AddressingMode
		{
			// The preset mode is used only when it has a value; otherwise the stored mode applies.
			get { return PresetData?.AddressingMode.HasValue  == true ? (S3AddressingMode)PresetData.AddressingMode.Value : _addressingMode; }
			set
			{
				if (_addressingMode != value)
				{
					_addressingMode = value;
					RaisePropertyChanged("AddressingMode");
				}
			}
		}


		#endregion

		#region [ AuthenticationRegion ]

		private string _authenticationRegion;

		/// <summary>Gets or sets authentication region.</summary>
		/// <value>The authentication region.</value>
		[XmlAttribute("AuthenticationRegion")]
		public string AuthenticationRegion
		{
			// Not overridden by any preset.
			get { return _authenticationRegion; }
			set
			{
				if (_authenticationRegion != value)
				{
					_authenticationRegion = value;
					RaisePropertyChanged("AuthenticationRegion");
				}
			}
		}
		#endregion

		#region [ BucketName ]

		private string _bucketName;

		/// <summary>Gets or sets the name of the bucket.</summary>
		/// <value>The name of the bucket.</value>
		[XmlAttribute("BucketName")]
		public string BucketName
		{
			get { return _bucketName; }
			set
			{
				if (_bucketName != value)
				{
					_bucketName = value;
					RaisePropertyChanged("BucketName");
				}
			}
		}

		#endregion

		/// <summary>Creates the configuration presenter.</summary>
		/// <returns>The new configuration presenter.</returns>
		protected override IConfigurationPresenter DoCreateConfigurationPresenter()
		{
			return new S3ConfigurationPresenter(this);
		}
	}
}
