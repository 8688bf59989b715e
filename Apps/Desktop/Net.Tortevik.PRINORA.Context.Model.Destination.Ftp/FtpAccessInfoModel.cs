using System;
using System.ComponentModel;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.Network;
using AuthMethod = PRINORA.Channel.Contract.DataContract.Network.AuthenticationMethod;

namespace Net.Tortevik.PRINORA.Context.Model.Destination.Ftp
{
	/// <summary>
	/// How the destination logs in to the FTP server: a login with a password, or (SFTP only) a
	/// login with a private key.
	/// </summary>
	public class FtpAccessInfoModel : ModelBase, IDataErrorInfo, ICloneable
	{
		private EnumModel<AuthenticationMethod> _authenticationMethod = EnumModel<AuthenticationMethod>.GetInstanse(AuthMethod.Password);
		private string _login = string.Empty;
		private string _password = string.Empty;
		private string _sshPrivateKey;

		public EnumModel<AuthenticationMethod> AuthenticationMethod
		{
			get { return _authenticationMethod; }
			set { SetField(ref _authenticationMethod, value ?? EnumModel<AuthenticationMethod>.GetInstanse(AuthMethod.Password)); }
		}

		public string Login
		{
			get { return _login; }
			set { SetField(ref _login, value ?? string.Empty); }
		}

		public string Password
		{
			get { return _password; }
			set { SetField(ref _password, value ?? string.Empty); }
		}

		public string SshPrivateKey
		{
			get { return _sshPrivateKey; }
			set { SetField(ref _sshPrivateKey, value); }
		}

		public string Error => this[nameof(Login)] ?? this[nameof(SshPrivateKey)];

		public string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case nameof(Login):
						return AuthenticationMethod.Value != AuthMethod.Manual && Login.Trim().Length == 0
							? "Enter the login."
							: null;
					case nameof(SshPrivateKey):
						return AuthenticationMethod.Value == AuthMethod.PublicKey && string.IsNullOrEmpty(SshPrivateKey)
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
			if (AuthenticationMethod.Value == AuthMethod.PublicKey && protocol != FtpProtocol.FtpShh)
			{
				return "A private key logs in over SFTP only.";
			}
			return Error;
		}

		public FtpAccessInfo ToContract()
		{
			return new FtpAccessInfo
			{
				AuthenticationMethod = AuthenticationMethod.Value,
				Login = Login,
				Password = Password,
				SshPrivateKey = SshPrivateKey
			};
		}

		public static FtpAccessInfoModel FromContract(FtpAccessInfo info)
		{
			var model = new FtpAccessInfoModel();
			if (info != null)
			{
				model.AuthenticationMethod = EnumModel<AuthenticationMethod>.GetInstanse(info.AuthenticationMethod);
				model.Login = info.Login;
				model.Password = info.Password;
				model.SshPrivateKey = info.SshPrivateKey;
			}
			return model;
		}

		public object Clone()
		{
			return FromContract(ToContract());
		}
	}
}
