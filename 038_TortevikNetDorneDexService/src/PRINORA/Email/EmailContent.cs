/*
 * Describes one outgoing email: recipient addresses, subject, body, an email type from the account
 * client, and attachments each carried as a file name with its raw bytes.
 */
using PRINORAAccount = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email
{
	public class EmailContent
	{
		public string[] To { get; set; }
		public string Subject { get; set; }
		public string Body { get; set; }
		public PRINORAAccount.EmailType EmailType { get; set; }
		public Attachment[] Attachements { get; set; }
		public class Attachment
		{
			public Attachment()
			{
			}

			public Attachment(string fileName, byte[] fileData)
			{
				this.FileName = fileName;
				this.FileData = fileData;
			}

			public string FileName { get; set; }
			public byte[] FileData { get; set; }
		}
	}
}
