/*
 * Mutable pair of mail recipient and sender strings; the parameterless constructor leaves both
 * null.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
	public class SmtpInfo : ISmtpInfo
	{
		public SmtpInfo()
		{
		}

		public SmtpInfo(string mailTo, string mailFrom) : this()
		{
			MailTo = mailTo;
			MailFrom = mailFrom;
		}

		public string MailTo { get; set; }
		public string MailFrom { get; set; }
	}
}
