using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tortevik.Net.DorneDex.Service.PRINORA.Email;
using Xunit;

namespace DorneDex.Tests.Service.Mail
{
	/// <summary>
	/// The service's SMTP sender (038 PRINORA/Email/SmtpClient) as a job's report mail goes out: one
	/// message per address, one result per address, against a small SMTP server on loopback.
	/// </summary>
	public class SmtpReportMailTests : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system pick a free loopback port. Port reads it back from LocalEndpoint
		/// once the listener has started.
		/// </summary>
		private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly List<string> _messages = new List<string>();
		private readonly Thread _thread;

		public SmtpReportMailTests()
		{
			// The listener must be listening before any test sends. The thread is a background
			// one, so a blocked accept never keeps the test process alive.
			_listener.Start();
			_thread = new Thread(Serve) { IsBackground = true };
			_thread.Start();
		}

		internal ushort Port => (ushort)((IPEndPoint)_listener.LocalEndpoint).Port;

		/// <summary>The messages taken (the job chain's runs mail their end here too).</summary>
		internal List<string> Messages => _messages;

		/// <summary>The user and password of each login (AUTH PLAIN), as "user:password".</summary>
		internal List<string> Logins { get; } = new List<string>();

		/// <summary>Plain SMTP (and AUTH PLAIN): refuses any recipient whose address starts with "refused".</summary>
		private void Serve()
		{
			// Stopping the listener makes AcceptTcpClient throw, which ends this loop. The catch
			// below is the only way out.
			try
			{
				while (true)
				{
					// Connections are served one at a time, in the order they were accepted.
					using (var client = _listener.AcceptTcpClient())
					using (var stream = client.GetStream())
					using (var reader = new StreamReader(stream, Encoding.ASCII))
					using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
					{
						writer.WriteLine("220 localhost ESMTP");
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							var verb = line.Split(' ')[0].ToUpperInvariant();
							// "250-" marks a continued EHLO reply and "250 " its last line, which
							// advertises AUTH PLAIN.
							if (verb == "EHLO") { writer.WriteLine("250-localhost"); writer.WriteLine("250 AUTH PLAIN"); }
							else if (verb == "HELO") writer.WriteLine("250 localhost");
							else if (verb == "AUTH")
							{
								var plain = line.Split(' ');
								// AUTH PLAIN carries its credentials either on the same line or
								// after an empty "334 " challenge.
								if (plain.Length < 3) writer.WriteLine("334 ");
								// The decoded form is identity NUL user NUL password, so [1] and
								// [2] hold user and password.
								var login = Encoding.UTF8.GetString(Convert.FromBase64String(plain.Length < 3 ? reader.ReadLine() : plain[2])).Split('\0');
								// The lock on _messages also guards Logins.
								lock (_messages) Logins.Add(login[1] + ":" + login[2]);
								writer.WriteLine("235 Authenticated");
							}
							else if (verb == "RCPT" && line.IndexOf("<refused", StringComparison.OrdinalIgnoreCase) >= 0) writer.WriteLine("550 No such user");
							else if (verb == "DATA")
							{
								writer.WriteLine("354 Go ahead");
								var data = new StringBuilder();
								while ((line = reader.ReadLine()) != null && line != ".") data.AppendLine(line);
								lock (_messages) _messages.Add(data.ToString());
								writer.WriteLine("250 Queued");
							}
							else if (verb == "QUIT") { writer.WriteLine("221 Bye"); break; }
							else writer.WriteLine("250 OK");
						}
					}
				}
			}
			catch (Exception) { /* listener stopped */ }
		}

		/// <summary>
		/// Each message carries one HTML body and one attachment, so every copy can be checked for
		/// subject, content type and attachment name.
		/// </summary>
		private static EmailContent Report(params string[] to) => new EmailContent
		{
			To = to,
			Subject = "Job \"Nightly\" succeeded",
			Body = "<p>Backup of <b>shop</b> done.</p>",
			Attachements = new[] { new EmailContent.Attachment("log.zip", Encoding.UTF8.GetBytes("log line")) }
		};

		[Fact]
		public void ReportGoesToEachAddressAsItsOwnMessage()
		{
			SendEmailResult[] results;
			using (var smtp = new SmtpClient("127.0.0.1", Port, "agent@localhost", null, null, false))
				results = smtp.Send(Report("a@localhost", "b@localhost"));

			// One result per address, in the order of To.
			Assert.Equal(new[] { "a@localhost", "b@localhost" }, results.Select(r => r.Address));
			Assert.All(results, r => Assert.Equal(EmailResultType.Success, r.EmailResultType));
			Assert.Equal(2, _messages.Count);
			Assert.Contains("To: a@localhost", _messages[0]);
			// Each message's headers name only its own recipient.
			Assert.DoesNotContain("b@localhost", _messages[0]);
			Assert.All(_messages, m =>
			{
				Assert.Contains("Subject: Job \"Nightly\" succeeded", m);
				Assert.Contains("text/html", m);
				Assert.Contains("log.zip", m);
			});
		}

		[Fact]
		public void RefusedAddressFailsAloneAndIsRetried()
		{
			SendEmailResult[] results;
			using (var smtp = new SmtpClient("127.0.0.1", Port, "agent@localhost", null, null, false))
				results = smtp.Send(Report("refused@localhost", "b@localhost"));

			// A 550 is expected to come back as FailedRetry with the server's reply text. The
			// other address still goes out, so exactly one message is stored.
			Assert.Equal(EmailResultType.FailedRetry, results[0].EmailResultType);
			Assert.Contains("No such user", results[0].ErrorMessage);
			Assert.Equal(EmailResultType.Success, results[1].EmailResultType);
			Assert.Single(_messages);
		}

		[Fact]
		public void NoServerMarksEveryAddressForRetry()
		{
			// The port is read before Stop, while the endpoint is still bound.
			var port = Port;
			_listener.Stop();
			// Nothing listens on the port any more, so every address is expected to be marked for
			// retry.
			var results = new SmtpClient("127.0.0.1", port, "agent@localhost", null, null, false).Send(Report("a@localhost", "b@localhost"));

			Assert.Equal(new[] { "a@localhost", "b@localhost" }, results.Select(r => r.Address));
			Assert.All(results, r => Assert.Equal(EmailResultType.FailedRetry, r.EmailResultType));
		}

		public void Dispose()
		{
			// Stopping the listener also ends the Serve thread.
			_listener.Stop();
		}
	}
}
