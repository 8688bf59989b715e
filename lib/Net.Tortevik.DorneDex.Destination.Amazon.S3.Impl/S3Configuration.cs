using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.PRINORA.Defs.Lic;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	/// <summary>The settings of an Amazon S3 destination (type 3): bucket, region, storage class, encryption.</summary>
	public class S3Configuration : ConfigurationBase, IS3Configuration
	{
		private IDestinationAccessInfo _accessInfo;

		public override short DestinationTypeId => (short)DestinationType.AmazonS3;

		public override IDestinationAccessInfo AccessInfo
		{
			// AccessInfo is never null: the first read makes an empty S3AccessInfo, and so does
			// the next read after null is assigned.
			get { return _accessInfo ?? (_accessInfo = new S3AccessInfo()); }
			set
			{
				// This compares references, so a different instance with the same keys still
				// replaces the old one and raises PropertyChanged.
				if (!ReferenceEquals(_accessInfo, value))
				{
					_accessInfo = value;
					RaisePropertyChanged(nameof(AccessInfo));
				}
			}
		}

		protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo()
		{
			return new S3ConfigurationInfo(this);
		}

		protected override IDestination DoCreateDestination()
		{
			return new S3Destination(this);
		}

		protected override IConfiguration DoCreateInstance()
		{
			// Only Id and Name are set here; the bucket, region, storage class, encryption and
			// acceleration come from DoCopyTo.
			return new S3Configuration { Id = Id, Name = Name };
		}

		/// <summary>
		/// DoCopyTo copies the five S3 settings and never AccessInfo. A target of another type is
		/// left as it is. A new S3 setting must be added here too, or copies will lose it.
		/// </summary>
		protected override void DoCopyTo(IConfiguration value)
		{
			if (value is S3Configuration target)
			{
				target.BucketName = BucketName;
				target.Region = Region;
				target.StorageClass = StorageClass;
				target.ServerSideEncryptionMethod = ServerSideEncryptionMethod;
				target.TransferAcceleration = TransferAcceleration;
			}
		}

		protected override IConfigurationPresenter DoCreateConfigurationPresenter()
		{
			return new S3ConfigurationPresenter(this);
		}

		private string _bucketName;

		/// <summary>The bucket that holds the backups.</summary>
		[XmlAttribute("BucketName")]
		public string BucketName
		{
			get { return _bucketName; }
			set
			{
				if (_bucketName != value)
				{
					_bucketName = value;
					RaisePropertyChanged(nameof(BucketName));
				}
			}
		}

		private string _region;

		/// <summary>The region's code (e.g. "eu-west-1"); empty: the bucket's own region.</summary>
		[XmlAttribute("Region")]
		public string Region
		{
			get { return _region; }
			set
			{
				if (_region != value)
				{
					_region = value;
					RaisePropertyChanged(nameof(Region));
				}
			}
		}

		private string _storageClass;

		/// <summary>The storage class's name, read by S3StorageClasses.FindValue.</summary>
		[XmlAttribute("StorageClass")]
		public string StorageClass
		{
			get { return _storageClass; }
			set
			{
				if (_storageClass != value)
				{
					_storageClass = value;
					RaisePropertyChanged(nameof(StorageClass));
				}
			}
		}

		private string _serverSideEncryptionMethod;

		/// <summary>The server-side encryption method's name; empty: none.</summary>
		[XmlAttribute("ServerSideEncryptionMethod")]
		public string ServerSideEncryptionMethod
		{
			get { return _serverSideEncryptionMethod; }
			set
			{
				if (_serverSideEncryptionMethod != value)
				{
					_serverSideEncryptionMethod = value;
					RaisePropertyChanged(nameof(ServerSideEncryptionMethod));
				}
			}
		}

		/// <summary>
		/// Null stays apart from false, so an unset value is not the same as an explicit "off".
		/// </summary>
		private bool? _transferAcceleration;

		/// <summary>Whether uploads go through the bucket's accelerate endpoint.</summary>
		[XmlAttribute("TransferAcceleration")]
		public bool? TransferAcceleration
		{
			get { return _transferAcceleration; }
			set
			{
				if (_transferAcceleration != value)
				{
					_transferAcceleration = value;
					RaisePropertyChanged(nameof(TransferAcceleration));
				}
			}
		}
	}
}
