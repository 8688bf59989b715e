using System;
using System.ComponentModel;
using System.Net.Mail;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email
{
	/// <summary>
	/// How a job's mail goes out, as the mail settings window edits it (a copy: <see cref="Clone"/>).
	/// An SMTP server needs its name, a port and a sender address, and a user when it asks for a
	/// login; a provider needs its sign-in (<see cref="EmailOauth"/>). <see cref="TestEmailCommand"/>
	/// has the service send a test mail with these settings to the job's addresses.
	/// </summary>
	public class EmailAdvancedSettingsModel : ModelBase, IEmailAdvancedSettings, IDataErrorInfo, ICloneable
	{
		/// <summary>
		/// A stored port of 0 is read back as this value.
		/// </summary>
		public const ushort DefaultSmtpPort = 25;

		private readonly DesktopChannelHandler _channel;
		private EmailType _emailType;
		private string _fromEmail;
		private string _smtpMailServer;
		/// <summary>
		/// A new model starts on port 25, not 0, so the Custom port check passes until the user
		/// clears the port.
		/// </summary>
		private ushort _portMailServer = DefaultSmtpPort;
		private bool _enableSsl;
		private bool _isActiveAuth;
		private string _userName;
		private string _password;

		public EmailAdvancedSettingsModel(DesktopChannelHandler channel = null)
		{
			_channel = channel;
			EmailOauth = new EmailOauthModel(this, channel);
			// Any parameter that is not a TestArgsModel still runs the test, with a fresh args
			// object that nobody reads.
			TestEmailCommand = CommandFactory.Create(p => Test(p as TestArgsModel));
		}

		/// <summary>The job's mail these settings belong to (its addresses receive the test mail).</summary>
		public EmailInfoModel EmailInfo { get; set; }

		public EmailType EmailType
		{
			get { return _emailType; }
			set
			{
				// Only a real change notifies the three radio properties, so the bindings of all
				// three follow a single choice.
				if (SetField(ref _emailType, value))
				{
					OnPropertyChanged(nameof(IsAutomatic));
					OnPropertyChanged(nameof(IsProvider));
					OnPropertyChanged(nameof(IsCustom));
				}
			}
		}

		/// <summary>The window's radio buttons: checking one chooses its kind (unchecking changes nothing).</summary>
		public bool IsAutomatic
		{
			get { return EmailType == EmailType.Automatic; }
			set { if (value) EmailType = EmailType.Automatic; }
		}

		public bool IsProvider
		{
			get { return EmailType == EmailType.Provider; }
			set { if (value) EmailType = EmailType.Provider; }
		}

		public bool IsCustom
		{
			get { return EmailType == EmailType.Custom; }
			set { if (value) EmailType = EmailType.Custom; }
		}

		public string FromEmail
		{
			get { return _fromEmail; }
			set { SetField(ref _fromEmail, value); }
		}

		public string SmtpMailServer
		{
			get { return _smtpMailServer; }
			set { SetField(ref _smtpMailServer, value); }
		}

		public ushort PortMailServer
		{
			get { return _portMailServer; }
			set { SetField(ref _portMailServer, value); }
		}

		public bool EnableSsl
		{
			get { return _enableSsl; }
			set { SetField(ref _enableSsl, value); }
		}

		public bool IsActiveAuth
		{
			get { return _isActiveAuth; }
			set { SetField(ref _isActiveAuth, value); }
		}

		public string UserName
		{
			get { return _userName; }
			set { SetField(ref _userName, value); }
		}

		public string Password
		{
			get { return _password; }
			set { SetField(ref _password, value); }
		}

		/// <summary>The sign-in with the mail provider (<see cref="EmailType.Provider"/>).</summary>
		public EmailOauthModel EmailOauth { get; private set; }

		/// <summary>Sends a test mail; the parameter (a <see cref="TestArgsModel"/>) gets the result.</summary>
		public DelegateCommand TestEmailCommand { get; }

		/// <summary>
		/// The app's channel is looked up on each use, not when the model is built.
		/// </summary>
		internal DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		public string Error
		{
			get
			{
				// This order decides which message Error reports when several fields fail: server,
				// port, sender, user, then sign-in.
				foreach (var name in new[] { nameof(SmtpMailServer), nameof(PortMailServer), nameof(FromEmail), nameof(UserName), nameof(EmailOauth) })
				{
					var error = this[name];
					if (error != null)
					{
						return error;
					}
				}
				return null;
			}
		}

		public bool IsModelValid => Error == null;

		public string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case nameof(SmtpMailServer):
						// Server, port, sender and user are checked only for the Custom kind. For
						// the other kinds they keep what was typed but are not checked.
						return IsCustom && string.IsNullOrWhiteSpace(SmtpMailServer) ? "Enter the SMTP server." : null;
					case nameof(PortMailServer):
						return IsCustom && PortMailServer == 0 ? "Enter the SMTP server's port." : null;
					case nameof(FromEmail):
						return IsCustom && !IsAddress(FromEmail) ? "Enter the sender's email address." : null;
					case nameof(UserName):
						// A user name is required only when the server asks for a login.
						return IsCustom && IsActiveAuth && string.IsNullOrWhiteSpace(UserName) ? "Enter the user name of the SMTP server." : null;
					case nameof(EmailOauth):
						return EmailType == EmailType.Provider && EmailOauth.Info == null ? "Sign in to the mail provider." : null;
					default:
						return null;
				}
			}
		}

		public static bool IsAddress(string address)
		{
			if (string.IsNullOrWhiteSpace(address))
			{
				return false;
			}
			try
			{
				return new MailAddress(address.Trim()).Address == address.Trim();
			}
			catch (FormatException)
			{
				return false;
			}
		}

		public EmailAdvancedSettingsInfo ToContract()
		{
			// Fields that belong to other kinds are dropped, and the user and password go out only
			// with a login. The port is sent for every kind.
			var custom = IsCustom;
			return new EmailAdvancedSettingsInfo
			{
				EmailType = EmailType,
				FromEmail = custom ? FromEmail?.Trim() : null,
				SmtpMailServer = custom ? SmtpMailServer?.Trim() : null,
				PortMailServer = PortMailServer,
				EnableSsl = custom && EnableSsl,
				IsActiveAuth = custom && IsActiveAuth,
				UserName = custom && IsActiveAuth ? UserName : null,
				Password = custom && IsActiveAuth ? Password : null,
				EmailOauth = EmailType == EmailType.Provider ? EmailOauth.Info : null
			};
		}

		public static EmailAdvancedSettingsModel FromContract(EmailAdvancedSettingsInfo info, DesktopChannelHandler channel = null)
		{
			var model = new EmailAdvancedSettingsModel(channel);
			if (info != null)
			{
				// Fields are written directly, so loading raises no change notices.
				model._emailType = info.EmailType;
				model._fromEmail = info.FromEmail;
				model._smtpMailServer = info.SmtpMailServer;
				model._portMailServer = info.PortMailServer == 0 ? DefaultSmtpPort : info.PortMailServer;
				model._enableSsl = info.EnableSsl;
				model._isActiveAuth = info.IsActiveAuth;
				model._userName = info.UserName;
				model._password = info.Password;
				model.EmailOauth.Info = info.EmailOauth;
			}
			return model;
		}

		public object Clone()
		{
			// The clone shares EmailInfo and the sign-in's Info with the original. It gets its own
			// command and sign-in model, and its plain fields are copied values.
			var clone = new EmailAdvancedSettingsModel(_channel)
			{
				EmailInfo = EmailInfo,
				_emailType = _emailType, _fromEmail = _fromEmail, _smtpMailServer = _smtpMailServer, _portMailServer = _portMailServer,
				_enableSsl = _enableSsl, _isActiveAuth = _isActiveAuth, _userName = _userName, _password = _password
			};
			clone.EmailOauth.Info = EmailOauth.Info;
			return clone;
		}

		private void Test(TestArgsModel args)
		{
			args = args ?? new TestArgsModel();
			// Besides valid settings, the test needs at least one address in the owning mail's
			// success or failure list.
			var error = Error ?? (EmailInfo == null || !EmailInfo.HasAddresses ? "Enter the address the mail goes to." : null);
			if (error != null)
			{
				// The result is written to args before throwing, so the window can show the
				// message although the exception ends the command.
				args.ErrorMessage = error;
				args.IsSucces = false;
				throw new InvalidOperationException(error);
			}
			// The test sends these settings, the ones being edited, rather than the job's saved
			// settings.
			var info = EmailInfo.ToContract(this);
			var jobId = EmailInfo.JobId;
			var result = Channel.RunF(s => s.SendTestEmail(info, jobId));
			// A null result counts as a failure.
			args.IsSucces = result?.IsSuccess ?? false;
			args.ErrorMessage = result?.Message;
			if (args.IsSucces != true)
			{
				throw new InvalidOperationException(result?.Message ?? "The test mail was not sent.");
			}
		}
	}
}
