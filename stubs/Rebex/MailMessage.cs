// Stand-in for Rebex's mail message types (Rebex.Mail, Rebex.Mime.Headers: a paid package NuGet does
// not serve): only the members the service's mail sender calls; the message is handed on to MimeKit.
using System.Collections.Generic;
using System.IO;
using MimeKit;
using Rebex.Mime.Headers;

namespace Rebex.Mime.Headers
{
	/// <summary>A list of addresses, given as one string ("a@x, b@y").</summary>
	public class MailAddressCollection : List<string>
	{
		public MailAddressCollection(string addresses)
		{
			if (!string.IsNullOrEmpty(addresses))
				AddRange(addresses.Split(new[] { ',', ';' }, System.StringSplitOptions.RemoveEmptyEntries));
		}

		public static implicit operator MailAddressCollection(string addresses) => new MailAddressCollection(addresses);

		public override string ToString() => string.Join(", ", this);
	}
}

namespace Rebex.Mail
{
	public class Attachment
	{
		public Attachment(byte[] data, string fileName)
		{
			Data = data;
			FileName = fileName;
		}

		public byte[] Data { get; }
		public string FileName { get; }
	}

	public class AttachmentCollection : List<Attachment>
	{
	}

	public class MailMessage
	{
		public MailAddressCollection From { get; set; }
		public MailAddressCollection To { get; set; }
		public string Subject { get; set; }
		public string BodyHtml { get; set; }
		public AttachmentCollection Attachments { get; } = new AttachmentCollection();

		/// <summary>The message as MimeKit builds it: an HTML body and the attachments.</summary>
		public MimeMessage ToMimeMessage()
		{
			var message = new MimeMessage();
			if (From != null)
				foreach (var a in From) message.From.Add(MailboxAddress.Parse(a.Trim()));
			if (To != null)
				foreach (var a in To) message.To.Add(MailboxAddress.Parse(a.Trim()));
			message.Subject = Subject ?? string.Empty;
			var body = new BodyBuilder { HtmlBody = BodyHtml ?? string.Empty };
			foreach (var att in Attachments)
				body.Attachments.Add(att.FileName, new MemoryStream(att.Data ?? new byte[0]));
			message.Body = body.ToMessageBody();
			return message;
		}
	}
}
