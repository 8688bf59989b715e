using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	/// <summary>The keys of an Amazon S3 or S3-compatible account; the secret key is stored encrypted.</summary>
	public class S3AccessInfo : IDestinationAccessInfo, INotifyPropertyChanged, ICloneable
	{
		private string _accessKey;
		private string _secretKey;

		public S3AccessInfo()
		{
		}

		public S3AccessInfo(string accessKey, string secretKey)
		{
			_accessKey = accessKey;
			_secretKey = secretKey;
		}

		[XmlAttribute("AccessKey")]
		public string AccessKey
		{
			get { return _accessKey; }
			set
			{
				// PropertyChanged is raised only when the value really changes, so setting the
				// same key again stays silent.
				if (_accessKey != value)
				{
					_accessKey = value;
					RaisePropertyChanged(nameof(AccessKey));
				}
			}
		}

		[XmlAttribute("SecretKey")]
		[XmlEncryption("SecretKey")]
		public string SecretKey
		{
			get { return _secretKey; }
			set
			{
				if (_secretKey != value)
				{
					_secretKey = value;
					RaisePropertyChanged(nameof(SecretKey));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// The new instance has the same keys but none of this instance's PropertyChanged
		/// listeners.
		/// </summary>
		public object Clone()
		{
			return new S3AccessInfo(AccessKey, SecretKey);
		}

		public override string ToString()
		{
			// Only the secret key's hash code goes into the text, never the key itself; a null
			// secret key gives an empty hash.
			return $"{nameof(AccessKey)}:\"{AccessKey}\"; {nameof(SecretKey)}.Hash:\"{SecretKey?.GetHashCode()}\"";
		}
	}
}
