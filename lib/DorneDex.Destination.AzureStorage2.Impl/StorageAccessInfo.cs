using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.AzureStorage2.Impl
{
	/// <summary>The storage account's name and key; the key is stored encrypted.</summary>
	public class StorageAccessInfo : IDestinationAccessInfo, INotifyPropertyChanged, ICloneable
	{
		private string _accountName;
		private string _accountKey;

		[XmlAttribute("AccountName")]
		public string AccountName
		{
			get { return _accountName; }
			set
			{
				if (_accountName != value)
				{
					_accountName = value;
					RaisePropertyChanged(nameof(AccountName));
				}
			}
		}

		/// <summary>
		/// XmlEncryption makes the settings serializer write the key protected when encryption is
		/// on.
		/// </summary>
		[XmlAttribute("AccountKey")]
		[XmlEncryption("AccountKey")]
		public string AccountKey
		{
			get { return _accountKey; }
			set
			{
				if (_accountKey != value)
				{
					_accountKey = value;
					RaisePropertyChanged(nameof(AccountKey));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Copies through the setters, so the clone starts with no PropertyChanged subscribers.
		/// </summary>
		public object Clone()
		{
			return new StorageAccessInfo { AccountName = AccountName, AccountKey = AccountKey };
		}

		public override string ToString()
		{
			return $"{nameof(AccountName)}:\"{AccountName}\"; {nameof(AccountKey)}.Hash:\"{AccountKey?.GetHashCode()}\"";
		}
	}
}
