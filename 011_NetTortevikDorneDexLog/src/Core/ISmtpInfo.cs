namespace Net.Tortevik.DorneDex.Log.Core {
	/// <summary>
	/// Mail addresses for sending job reports.
	/// </summary>
	public interface ISmtpInfo {
		string MailTo { get; set; }
		string MailFrom { get; set; }

	}
}
