using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Email
{
	/// <summary>
	/// How a job's mail is sent: by the product's own mail service, through a Gmail account (its
	/// SMTP login, or OAuth: Provider), or by an SMTP server given in the settings. The numbers are
	/// the service's.
	/// </summary>
	[DataContract]
	public enum EmailType : byte
	{
		[EnumMember]
		Automatic = 0,

		[EnumMember]
		Gmail = 1,

		[EnumMember]
		Custom = 2,

		/// <summary>The mail provider signed in to by OAuth, which is Gmail (the service's GmailOAuth).</summary>
		[EnumMember]
		Provider = 3
	}
}
