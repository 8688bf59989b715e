using PRINORA.Channel.Contract.DataContract.JobInfo.Email;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email
{
	/// <summary>How a job's mail goes out: the product's own service (automatic), a mail provider signed in with OAuth, or an SMTP server.</summary>
	public interface IEmailAdvancedSettings
	{
		EmailType EmailType { get; set; }

		string FromEmail { get; set; }

		string SmtpMailServer { get; set; }

		ushort PortMailServer { get; set; }

		bool EnableSsl { get; set; }

		bool IsActiveAuth { get; set; }

		string UserName { get; set; }

		string Password { get; set; }
	}
}
