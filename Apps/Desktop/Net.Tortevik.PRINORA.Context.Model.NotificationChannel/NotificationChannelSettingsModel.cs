using System;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Notification;

namespace Net.Tortevik.PRINORA.Context.Model.NotificationChannel
{
	/// <summary>
	/// The settings of a notification channel (Slack, Microsoft Teams, Discord or a custom
	/// webhook) as its window edits them: its name, the webhook address and, for a custom
	/// webhook, the content type and body. They are read from the service (the channel's, or a
	/// new channel's defaults), checked (<see cref="Validate"/>), tested and saved through it.
	/// </summary>
	public class NotificationChannelSettingsModel : ModelBase
	{
		private readonly JobNotificationChannelItemModel _owner;
		private readonly DesktopChannelHandler _channel;
		/// <summary>
		/// Fields start empty and every setter maps null to empty, so Check can trim them without
		/// null checks.
		/// </summary>
		private string _name = string.Empty;
		private string _webhookUrl = string.Empty;
		private string _contentType = "application/json";
		private string _body = string.Empty;
		private string _error;

		public NotificationChannelSettingsModel(JobNotificationChannelItemModel owner, NotificationChannelType notificationChannelType, DesktopChannelHandler channel = null)
		{
			_owner = owner ?? throw new ArgumentNullException(nameof(owner));
			NotificationChannelType = notificationChannelType;
			_channel = channel;
			LoadNotificationChannelSettingsCommand = CommandFactory.Create(p => Load());
			// Save is offered only while Error is null. Before the first Validate it is null, so
			// Save is enabled.
			SaveNotificationChannelSettingsCommand = CommandFactory.Create(p => Save(), p => IsModelValid);
			// Only a TestArgsModel parameter gets the outcome. With anything else, failures are
			// thrown.
			TestNotificationChannelSettingsCommand = CommandFactory.Create(p => Test(p as TestArgsModel));
		}

		/// <summary>The settings of a channel of the kind for the job's channel <paramref name="owner"/>.</summary>
		public static NotificationChannelSettingsModel Create(JobNotificationChannelItemModel owner, NotificationChannelType notificationChannelType, DesktopChannelHandler channel = null)
		{
			return new NotificationChannelSettingsModel(owner, notificationChannelType, channel);
		}

		public NotificationChannelType NotificationChannelType { get; }

		public int? NotificationChannelId { get; set; }

		public string Name
		{
			get { return _name; }
			set { SetField(ref _name, value ?? string.Empty); }
		}

		public string WebhookUrl
		{
			get { return _webhookUrl; }
			// The address is trimmed as it is set. The name is trimmed only in Check and
			// ToContract.
			set { SetField(ref _webhookUrl, (value ?? string.Empty).Trim()); }
		}

		public string ContentType
		{
			get { return _contentType; }
			set { SetField(ref _contentType, value ?? string.Empty); }
		}

		public string Body
		{
			get { return _body; }
			set { SetField(ref _body, value ?? string.Empty); }
		}

		/// <summary>What the last check found wrong, or null.</summary>
		public string Error
		{
			get { return _error; }
			private set
			{
				// IsModelValid is raised only when Error really changes.
				if (SetField(ref _error, value))
				{
					OnPropertyChanged(nameof(IsModelValid));
				}
			}
		}

		public bool IsModelValid => Error == null;

		public DelegateCommand LoadNotificationChannelSettingsCommand { get; }

		public DelegateCommand SaveNotificationChannelSettingsCommand { get; }

		/// <summary>Has the service send a test message; the parameter (a TestArgsModel) gets the outcome.</summary>
		public DelegateCommand TestNotificationChannelSettingsCommand { get; }

		/// <summary>
		/// The injected handler if given, else the app's, read on every call.
		/// </summary>
		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		/// <summary>Checks the settings; the finding is in <see cref="Error"/>.</summary>
		public bool Validate()
		{
			Error = Check();
			return IsModelValid;
		}

		private string Check()
		{
			if (Name.Trim().Length == 0)
			{
				return "Enter the channel's name.";
			}
			if (!Uri.TryCreate(WebhookUrl, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
			{
				return "Enter the webhook's web address (http or https).";
			}
			// The content type matters only for a custom webhook.
			if (NotificationChannelType == NotificationChannelType.CustomWebhook && ContentType.Trim().Length == 0)
			{
				return "Enter the content type of the webhook's body.";
			}
			return null;
		}

		public BaseNotificationChannelInfo ToContract()
		{
			BaseNotificationChannelInfo info;
			switch (NotificationChannelType)
			{
				case NotificationChannelType.Slack:
					info = new SlackNotificationChannelInfo { WebhookUrl = WebhookUrl };
					break;
				case NotificationChannelType.MsTeams:
					info = new MsTeamsNotificationChannelInfo { WebhookUrl = WebhookUrl };
					break;
				case NotificationChannelType.Discord:
					info = new DiscordNotificationChannelInfo { WebhookUrl = WebhookUrl };
					break;
				case NotificationChannelType.CustomWebhook:
					info = new CustomWebhookNotificationChannelInfo { WebhookUrl = WebhookUrl, ContentType = ContentType, Body = Body };
					break;
				default:
					// Any other channel type has no contract to build.
					throw new InvalidOperationException("No settings for the channel type " + NotificationChannelType + ".");
			}
			// A null id makes the service treat these as a new channel.
			info.NotificationChannelId = NotificationChannelId;
			info.Name = Name.Trim();
			return info;
		}

		public void FromContract(BaseNotificationChannelInfo info)
		{
			// A null info leaves every field as it was.
			if (info == null)
			{
				return;
			}
			NotificationChannelId = info.NotificationChannelId;
			Name = info.Name;
			// For kinds other than custom, ContentType and Body keep their current values.
			switch (info)
			{
				case SlackNotificationChannelInfo slack: WebhookUrl = slack.WebhookUrl; break;
				case MsTeamsNotificationChannelInfo teams: WebhookUrl = teams.WebhookUrl; break;
				case DiscordNotificationChannelInfo discord: WebhookUrl = discord.WebhookUrl; break;
				case CustomWebhookNotificationChannelInfo custom:
					WebhookUrl = custom.WebhookUrl;
					ContentType = custom.ContentType;
					Body = custom.Body;
					break;
			}
		}

		private void Load()
		{
			// Copied into locals so the lambdas capture the values read at call time.
			var id = NotificationChannelId;
			var type = NotificationChannelType;
			// With an id the saved channel is read; without one, the kind's defaults.
			FromContract(id != null
				? Channel.RunF(s => s.LoadNotificationChannelSettings(id.Value)).GetValueOrThrow()
				: Channel.RunF(s => s.LoadDefaultNotificationChannelSettings(type)).GetValueOrThrow());
		}

		private void Save()
		{
			// Checked again here, since the command's CanExecute reflects only the last check.
			if (!Validate())
			{
				throw new InvalidOperationException(Error);
			}
			var info = ToContract();
			var link = _owner.ToContract();
			// The id the service returns is kept, so a later save updates the same channel.
			NotificationChannelId = Channel.RunF(s => s.SaveNotificationChannelSettings(link, info)).GetValueOrThrow();
		}

		private void Test(TestArgsModel args)
		{
			try
			{
				if (!Validate())
				{
					throw new InvalidOperationException(Error);
				}
				var info = ToContract();
				var ok = Channel.RunF(s => s.TestNotificationChannelSettings(info)).GetValueOrThrow();
				if (args != null)
				{
					args.ErrorMessage = ok ? null : "The channel did not take the test message.";
					args.IsSucces = ok;
				}
			}
			catch (Exception ex) when (args != null)
			{
				args.ErrorMessage = ex.Message;
				args.IsSucces = false;
			}
		}
	}
}
