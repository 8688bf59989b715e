using System;
using System.ComponentModel;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.Network;
using AuthMethod = Net.Tortevik.PRINORA.Context.Model.Security.AuthenticationMethod;
using ContractAuthMethod = PRINORA.Channel.Contract.DataContract.Network.AuthenticationMethod;

namespace Net.Tortevik.PRINORA.Context.Model.Destination.Ftp
{
	/// <summary>
	/// How the destination logs in to the FTP server: a login with a password, or (SFTP only) a
	/// login with a private key.
	/// </summary>
	public class FtpAccessInfoModel : DataModel, ICloneable
	{
		private EnumModel<AuthMethod> _authenticationMethod = EnumModel<AuthMethod>.GetInstanse(AuthMethod.Password);
		private string _userName = string.Empty;
		private string _password = string.Empty;
		private string _sshPrivateKey;

		public EnumModel<AuthMethod> AuthenticationMethod
		{
			get { return _authenticationMethod; }
			// Null falls back to a password login.
			set { SetField(ref _authenticationMethod, value ?? EnumModel<AuthMethod>.GetInstanse(AuthMethod.Password)); }
		}

		/// <summary>The ways to log in the user can choose.</summary>
		public System.Collections.Generic.IList<EnumModel<AuthMethod>> AuthenticationMethods { get; } = EnumModel<AuthMethod>.GetAll();

		public string UserName
		{
			get { return _userName; }
			// Null becomes empty, so the check below can trim it without a null test.
			set { SetField(ref _userName, value ?? string.Empty); }
		}

		public string Password
		{
			get { return _password; }
			set { SetField(ref _password, value ?? string.Empty); }
		}

		public string SshPrivateKey
		{
			get { return _sshPrivateKey; }
			// Unlike the login and password, this may stay null.
			set { SetField(ref _sshPrivateKey, value); }
		}

		/// <summary>
		/// The first message wins, and the login is checked before the key.
		/// </summary>
		public override string Error => this[nameof(UserName)] ?? this[nameof(SshPrivateKey)];

		public override string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case nameof(UserName):
						// A Manual login needs no user name, and a name made only of spaces counts
						// as empty.
						return AuthenticationMethod.Value != AuthMethod.Manual && UserName.Trim().Length == 0
							? "Enter the login."
							: null;
					case nameof(SshPrivateKey):
						return AuthenticationMethod.Value == AuthMethod.Key && string.IsNullOrEmpty(SshPrivateKey)
							? "Load the private key."
							: null;
					default:
						return null;
				}
			}
		}

		/// <summary>What this login can't do with the protocol, or null: a key logs in over SFTP only.</summary>
		public string ValidateFor(FtpProtocol protocol)
		{
			// Adds the protocol rule to Error: with Key, any protocol but FtpShh fails first.
			if (AuthenticationMethod.Value == AuthMethod.Key && protocol != FtpProtocol.FtpShh)
			{
				return "A private key logs in over SFTP only.";
			}
			return Error;
		}

		public FtpAccessInfo ToContract()
		{
			return new FtpAccessInfo
			{
				AuthenticationMethod = (ContractAuthMethod)AuthenticationMethod.Value,
				Login = UserName,
				Password = Password,
				SshPrivateKey = SshPrivateKey
			};
		}

		public static FtpAccessInfoModel FromContract(FtpAccessInfo info)
		{
			var model = new FtpAccessInfoModel();
			// A null info gives the defaults: a password login, an empty login and password, and
			// no key.
			if (info != null)
			{
				model.AuthenticationMethod = EnumModel<AuthMethod>.GetInstanse((AuthMethod)info.AuthenticationMethod);
				model.UserName = info.Login;
				model.Password = info.Password;
				model.SshPrivateKey = info.SshPrivateKey;
			}
			return model;
		}

		public object Clone()
		{
			// A round trip through the contract gives a copy with its own values.
			return FromContract(ToContract());
		}
	}
}
