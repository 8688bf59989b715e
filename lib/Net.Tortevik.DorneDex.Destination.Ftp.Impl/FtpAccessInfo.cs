using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>The login of an FTP/SFTP destination: user, password and, for SFTP, a private key; secrets are stored encrypted.</summary>
	public class FtpAccessInfo : IDestinationAccessInfo, INotifyPropertyChanged, ICloneable
	{
		private string _userName;
		private string _password;
		private string _sshPrivateKey;
		/// <summary>
		/// New logins use password authentication until it is changed.
		/// </summary>
		private SFtpAuthenticationMethod _sftpAuthenticationMethod = SFtpAuthenticationMethod.Password;

		[XmlAttribute("UserName")]
		public string UserName
		{
			get { return _userName; }
			set { if (_userName != value) { _userName = value; RaisePropertyChanged(nameof(UserName)); } }
		}

		[XmlAttribute("Password")]
		[XmlEncryption("Password")]
		public string Password
		{
			get { return _password; }
			set { if (_password != value) { _password = value; RaisePropertyChanged(nameof(Password)); } }
		}

		/// <summary>The private key's text (OpenSSH or PEM); its passphrase is the password.</summary>
		[XmlAttribute("SshPrivateKey")]
		[XmlEncryption("SshPrivateKey")]
		public string SshPrivateKey
		{
			get { return _sshPrivateKey; }
			set { if (_sshPrivateKey != value) { _sshPrivateKey = value; RaisePropertyChanged(nameof(SshPrivateKey)); } }
		}

		[XmlAttribute("SFtpAuthenticationMethod")]
		public SFtpAuthenticationMethod SFtpAuthenticationMethod
		{
			get { return _sftpAuthenticationMethod; }
			set { if (_sftpAuthenticationMethod != value) { _sftpAuthenticationMethod = value; RaisePropertyChanged(nameof(SFtpAuthenticationMethod)); } }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public object Clone()
		{
			// Built through a new object's setters, so listeners of this one are not carried over.
			return new FtpAccessInfo { UserName = UserName, Password = Password, SshPrivateKey = SshPrivateKey, SFtpAuthenticationMethod = SFtpAuthenticationMethod };
		}

		public override string ToString()
		{
			// Only the password's hash code is logged, never its text, and the private key is left
			// out entirely; equal hashes within one run show an unchanged password.
			return $"{nameof(UserName)}:\"{UserName}\"; {nameof(Password)}.Hash:\"{Password?.GetHashCode()}\"; {nameof(SFtpAuthenticationMethod)}:\"{SFtpAuthenticationMethod}\"";
		}
	}
}
