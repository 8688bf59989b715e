using System;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Destination;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email.Command;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email
{
	/// <summary>
	/// The sign-in with a mail provider (OAuth 2): the service gives the address where the user
	/// signs in (<see cref="GetAuthUrlCommand"/>), the user brings back the code shown there, and
	/// <see cref="ConfirmCommand"/> has the service change it for the account's tokens.
	/// </summary>
	public class EmailOauthModel : ModelBase
	{
		private Oauth2AuthState _state;
		private string _code;
		private string _authUrl;
		private EmailOauthInfo _info;

		public EmailOauthModel(EmailAdvancedSettingsModel settings, DesktopChannelHandler channel = null)
		{
			Settings = settings;
			Channel = () => channel ?? AppModel.Instance.AppController.ChannelHandler;
			GetAuthUrlCommand = CommandFactory.Create(p => GetAuthUrl());
			ConfirmCommand = new EmailConfirmOauthCommand(this);
		}

		public EmailAdvancedSettingsModel Settings { get; }

		internal Func<DesktopChannelHandler> Channel { get; }

		public Oauth2AuthState State
		{
			get { return _state; }
			set { SetField(ref _state, value); }
		}

		/// <summary>The code the provider showed the user.</summary>
		public string Code
		{
			get { return _code; }
			set { SetField(ref _code, value); }
		}

		public string AuthUrl
		{
			get { return _authUrl; }
			private set { SetField(ref _authUrl, value); }
		}

		/// <summary>The account's tokens (null: not signed in).</summary>
		public EmailOauthInfo Info
		{
			get { return _info; }
			set
			{
				if (SetField(ref _info, value))
				{
					OnPropertyChanged(nameof(AccountEmail));
				}
			}
		}

		public string AccountEmail => Info?.AccountEmail;

		public DelegateCommand GetAuthUrlCommand { get; }

		public EmailConfirmOauthCommand ConfirmCommand { get; }

		private void GetAuthUrl()
		{
			var type = Settings.EmailType;
			AuthUrl = Channel().RunF(s => s.GetEmailOauthUrl(type)).GetValueOrThrow();
			Code = null;
			State = Oauth2AuthState.Waiting;
		}
	}
}
