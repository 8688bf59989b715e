using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	/// <summary>
	/// User credentials.
	/// </summary>
	[DataContract]
	public class UserCredentials : INotifyPropertyChanged
	{
		// Fields

		private string _domain;
		private string _userName;
		/// <summary>
		/// Held as plain text in memory; the Password attribute handles encryption only on XML.
		/// </summary>
		private string _password;


		/// <summary>
		/// Initialize a new instance of the <see cref="UserCredentials" /> class.
		/// </summary>
		public UserCredentials()
		{
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="UserCredentials" /> class.
		/// </summary>
		public UserCredentials( string domain, string userName, string password )
		{
			// Assigns fields directly, so construction raises no PropertyChanged.
			_domain = domain;
			_userName = userName;
			_password = password;
		}

		/// <summary>
		/// Gets or sets the domain name.
		/// </summary>
		[XmlAttribute( "Domain" )]
		[DataMember]
		public string Domain
		{
			get { return _domain; }
			set
			{
				// Equal values are ignored, so re-setting the same value raises no event.
				if (_domain != value)
				{
					_domain = value;
					RaisePropertyChanged("Domain");
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the user.
		/// </summary>
		[XmlAttribute("UserName")]
		[DataMember]
		public string UserName
		{
			get { return _userName; }
			set
			{
				if (_userName != value)
				{
					_userName = value;
					RaisePropertyChanged("UserName");
				}
			}
		}

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		[XmlAttribute( "Password" )]
		[XmlEncryption("Password")]
		[DataMember]
		public string Password
		{
			get { return _password; }
			set
			{
				if (_password != value)
				{
					_password = value;
					RaisePropertyChanged( "Password" );
				}
			}
		}

		/// <summary>
		/// Split the full user name to user name and domain name.
		/// </summary>
		/// <param name="fullName">Full user name.</param>
		/// <param name="userName">Out user name.</param>
		/// <param name="domain">Out domain name.</param>
		public static void ExtractUserData( string fullName, out string userName, out string domain )
		{
			// Null or empty input yields two empty strings, never nulls.
			if (string.IsNullOrEmpty(fullName))
			{
				userName = string.Empty;
				domain = string.Empty;
				return;
			}

			var charIndex = fullName.IndexOf( "\\", StringComparison.Ordinal );
			// Example: "CORP\ann" gives domain "CORP", user "ann"; "\ann" falls through unsplit.
			if (charIndex > 0 && charIndex < fullName.Length - 1)
			{
				userName = fullName.Substring( charIndex + 1 );
				domain = new string( fullName.Take( charIndex ).ToArray() );
				return;
			}

			charIndex = fullName.IndexOf( "@", StringComparison.Ordinal );
			if (charIndex > 0 && charIndex < fullName.Length - 1)
			{
				userName = new string( fullName.Take( charIndex ).ToArray() );
				domain = fullName.Substring( charIndex + 1 );
				return;
			}

			// Anything else, including "ann@" or "CORP\", is taken whole as the user name.
			userName = fullName;
			domain = string.Empty;
		}

		/// <summary>
		/// Combine user data to the full user name.
		/// </summary>
		/// <param name="domainName">Domain name.</param>
		/// <param name="userName">User name.</param>
		public static string CombineUserName( string domainName, string userName )
		{
			// Both empty gives "", never null.
			if (string.IsNullOrEmpty(domainName) && string.IsNullOrEmpty(userName))
				return string.Empty;

			// A domain with an empty user still yields "DOMAIN\".
			if (!string.IsNullOrEmpty( domainName ))
				return domainName + "\\" + userName;

			return userName;
		}

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raise the property changed event.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		protected void RaisePropertyChanged( string propertyName )
		{
			// With no subscribers the event is skipped.
			if (PropertyChanged != null)
				PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
		}

		/// <summary>
		/// Gets the full user name composed from domain name and user name.
		/// </summary>
		/// <returns>String instance containing the full name.</returns>
		public string FullUserName()
		{
			var domainName = Domain;

			// Unlike CombineUserName, returns null when the user name is empty, even if a domain
			// is set.
			if (!string.IsNullOrEmpty( UserName ))
			{
				if (!string.IsNullOrEmpty( domainName ))
					return domainName + "\\" + UserName;

				return UserName;
			}
			return null;
		}

		public override string ToString()
		{
			var domainName = Domain;
			// A missing domain is shown as the local machine name, e.g. "HOST\ann".
			if (string.IsNullOrEmpty( domainName ))
				domainName = Environment.MachineName;
			return domainName + "\\" + UserName;
		}
	}
}
