/*
 * Email sending outcomes: one tied to an address with result type and error text, and one without
 * an address.
 */
namespace Tortevik.Net.DorneDex.Service.PRINORA.Email
{
	public class SendEmailResult
	{
		public string Address { get; set; }
		public EmailResultType EmailResultType { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class SendedEmailResult
	{
		public string ErrorMessage { get; set; }
		public EmailResultType EmailResultType { get; set; }
	}
}
