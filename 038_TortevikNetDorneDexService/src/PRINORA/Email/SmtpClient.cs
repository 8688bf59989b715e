/*
 * Sends HTML mail with attachments over SMTP using Rebex Smtp, one message per recipient over a
 * single connection. Connection and login are exposed as settable properties, IsConnected and
 * IsAuthenticated, whose setters connect, disconnect or log in. Send sets them lazily in that
 * order, connecting first and then authenticating. The connection stays open between Send calls
 * until Dispose disconnects it. Results are one per recipient, whether delivery fails for that
 * address alone or the connection step fails for all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Net.Tortevik.DorneDex.Tools;
using Rebex.Mail;
using Rebex.Mime.Headers;
using Rebex.Net;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email
{
    public class SmtpClient : IEmailClient, IDisposable
    {
        private readonly string _password;

        /// <summary>
        /// Null before the first login attempt and read as false; reset to false on disconnect and
        /// before each new connect.
        /// </summary>
        private bool? _isAuthenticated;
        private readonly Rebex.Net.Smtp _smtpClient;

        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

        public SmtpClient(string serverName, UInt16 portNumber, string addressFrom, string login, string password, bool useSsl)
        {
            Log.Debug("{0}. ServerName: \"{1}\"; PortNumber: \"{2}\"; From: \"{3}\"; Login: \"{4}\"; PasswordHash: \"{5}\"; UseSsl: \"{6}\"",
            "SmtpClient", serverName, portNumber, addressFrom, login, password?.GetHashCode(), useSsl);
            
            AddressFrom = addressFrom;
            ServerName = serverName;
            PortNumber = portNumber;
            Login = login;
            UseSsl = useSsl;
            _password = password;

            // Allows TLS 1.0 to 1.2 and leaves certificate acceptance off, with SslServerName
            // matching the host used in Connect. Delivery status notifications are not requested.
            _smtpClient = new Rebex.Net.Smtp
            {
                Settings =
                {
                    SslAllowedSuites = TlsCipherSuite.All,
                    SslAllowedVersions = TlsVersion.TLS12 | TlsVersion.TLS11 | TlsVersion.TLS10,
                    SslAcceptAllCertificates = false,
                    SslServerName = serverName
                },
                DeliveryStatusNotificationConditions = DeliveryStatusNotificationConditions.None
            };
        }

        public bool IsConnected
        {
            get { return _smtpClient.IsConnected; }
            set
            {
                // Setting the current state again does nothing, so repeated assignments cause no
                // reconnect.
                if (_smtpClient.IsConnected != value)
                {
                    Log.Debug("{0}. Set: \"{1}\".", nameof(IsConnected), value);
                    if (value)
                    {
                        var sslMode = EvaluateSslMode();
                        Log.Debug("{0}. Connecting to the server... ServerName: \"{1}\"; PortNumber: \"{2}\"; SslMode: \"{3}\".",
                            nameof(IsConnected), ServerName, PortNumber, sslMode);
                        _smtpClient.Connect(ServerName, PortNumber, sslMode);
                    }
                    else
                    {
                        Log.Debug("{0}. Disconnecting from the server...", nameof(IsConnected));
                        _smtpClient.Disconnect();
                        // Cleared so the next connection logs in again.
                        _isAuthenticated = false;
                    }

                    Log.Debug("{0}. Return.", nameof(IsConnected));
                }
            }
        }

        public bool IsAuthenticated
        {
            get { return _isAuthenticated.GetValueOrDefault(); }
            set
            {
                if (_isAuthenticated.GetValueOrDefault() != value)
                {
                    Log.Debug("{0}. Set: \"{1}\".", nameof(IsAuthenticated), value);
                    // Logs in only when Login is set and the server lists at least one method; a
                    // null list counts as 1, so login is still tried. Otherwise the flag is only
                    // recorded, so a server listing no methods leaves IsAuthenticated true with no
                    // Login call.
                    if (value && !string.IsNullOrEmpty(Login) && (_smtpClient.GetSupportedAuthenticationMethods()?.Length ?? 1) > 0)
                    {
                        Log.Debug("{0}. Login...", nameof(IsAuthenticated));
                        _smtpClient.Login(Login, _password);
                        _isAuthenticated = true;
                    }
                    else
                    {
                        _isAuthenticated = value;
                    }
                    Log.Debug("{0}. Return.", nameof(IsAuthenticated));
                }
            }
        }
        
        public SendEmailResult[] Send(EmailContent contentMail)
        {
            Log.Debug(nameof(Send));
            var results = new List<SendEmailResult>();
            try
            {
                if (!IsConnected)
                {
                    // Reset before reconnecting, because a dropped connection can leave the flag
                    // true from the previous session.
                    _isAuthenticated = false;
                    IsConnected = true;
                }

                if (!string.IsNullOrEmpty(Login) && !IsAuthenticated)
                {
                    IsAuthenticated = true;
                }

                // Built once and added to each recipient's message.
                var attachments = new AttachmentCollection();
                if (contentMail.Attachements != null)
                {
                    foreach (var att in contentMail.Attachements)
                    {
                        attachments.Add(new Attachment(att.FileData, att.FileName));
                    }
                }
                
                foreach (var toAddress in contentMail.To)
                {
                    // The per-recipient catch records FailedRetry and moves on to the next
                    // address.
                    try
                    {
                        var mail = new MailMessage
                        {
                            From = AddressFrom,
                            To = toAddress,
                            Subject = contentMail.Subject,
                            BodyHtml = contentMail.Body
                        };
                        mail.Attachments.AddRange(attachments);

                        _smtpClient.Send(mail);
                        results.Add(new SendEmailResult
                                    {
                                        Address = toAddress,
                                        EmailResultType = EmailResultType.Success,
                                        ErrorMessage = string.Empty
                                    });
                    }
                    catch (Exception ex)
                    {
                        results.Add(new SendEmailResult
                        {
                            EmailResultType = EmailResultType.FailedRetry,
                            Address = toAddress,
                            ErrorMessage = ex.GetFullMessage()
                        });
                    }                    
                }
            }
            catch (Exception ex)
            {
                // Reached only for failures before the loop, such as connect, login or attachment
                // setup, so no address is reported twice.
                results.AddRange(contentMail.To.Select(s => new SendEmailResult
                                                            {
                                                                EmailResultType = EmailResultType.FailedRetry,
                                                                ErrorMessage = ex.GetFullMessage(),
                                                                Address = s
                                                            }));
                Log.Error(ex, nameof(Send));
            }

            Log.Debug("{0}. Return", nameof(Send));
            return results.ToArray();
        }

		public string ServerName { get; }


		public UInt16 PortNumber { get; }


		public string AddressFrom { get; }


		public string Login { get; }


		public bool UseSsl { get; }

		private SslMode EvaluateSslMode()
		{
			// UseSsl with port 465 gives Implicit TLS from the first byte, any other port such as
			// 587 gives Explicit, and UseSsl false gives None whatever the port.
			return UseSsl ? (PortNumber == 465 ? SslMode.Implicit : SslMode.Explicit) : SslMode.None;
		}


        /// <summary>
        /// Closes the connection kept open across Send calls.
        /// </summary>
        public void Dispose()
        {
            _smtpClient.Disconnect();
        }
    }
}
