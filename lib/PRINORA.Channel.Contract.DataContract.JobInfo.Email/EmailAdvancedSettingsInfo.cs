using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Email
{
	/// <summary>The mail server a job's mail goes through, and the account on it.</summary>
	[DataContract]
	public class EmailAdvancedSettingsInfo
	{
		[DataMember]
		public EmailType EmailType { get; set; }

		[DataMember]
		public string FromEmail { get; set; }

		[DataMember]
		public string SmtpMailServer { get; set; }

		[DataMember]
		public ushort PortMailServer { get; set; }

		[DataMember]
		public bool EnableSsl { get; set; }

		/// <summary>Whether the server asks for the account below.</summary>
		[DataMember]
		public bool IsActiveAuth { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }

		/// <summary>The tokens of the account when the mail goes through an OAuth provider.</summary>
		[DataMember]
		public EmailOauthInfo EmailOauth { get; set; }
	}
}
