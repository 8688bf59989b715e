/*
 * Sends a message through a remote account API instead of talking to a mail server. Send signs the
 * agent key with the machine's OS signature and passes the whole message, with all recipients, as
 * one SendEmailList call made through PrinoraAgentKeyHandler.PrinoraAccountApiInvoke. Each
 * per-address entry in the response becomes a SendEmailResult. If anything throws, each address in
 * To gets a FailedRetry result carrying the exception's full message. The class holds only the
 * service context and a fixed sender address, so Dispose has nothing to release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Ext;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.OS;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email
{
    public class DorneDexEmailClient : IEmailClient, IDisposable
    {
        /// <summary>
        /// Passed unchanged to PrinoraAccountApiInvoke, which supplies the API client and the
        /// identificator used to build each request.
        /// </summary>
        private readonly ServiceContext _serviceContext;

        /// <summary>
        /// Sent as From in every request; nothing in this class changes it.
        /// </summary>
        private string from = "noreply@sender.example";
        /// <summary>
        /// Fetches the logger through LogManager on every access rather than caching it.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

        public DorneDexEmailClient(ServiceContext serviceContext)
        {
            _serviceContext = serviceContext;
        }

        /// <summary>
        /// Nothing is held that needs releasing.
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Returns one result per response entry on success and one per To address on failure, so
        /// the success count follows the server's reply, not the recipient list.
        /// </summary>
        public SendEmailResult[] Send(EmailContent contentMail)
        {
            Log.Debug("{0}. EmailType: \"{1}\"; Subject: \"{2}\"; To: \"{3}\"", "Send", contentMail.EmailType, contentMail.Subject, contentMail.To);
            var results = new List<SendEmailResult>();
            try
            {
                // Computed once so that the same value is sent as OsSignature and signed with the
                // agent key into AccessToken; the two must match.
                string osSignature = OsUtils.GetOsSignature();

                // The request is built inside the callback so AgentKey and the token come from the
                // identificator passed in at call time. When Attachements is null, the
                // null-conditional leaves Attachments null rather than an empty array.
                SendEmailListResponseInfo[] resp = PrinoraAgentKeyHandler.PrinoraAccountApiInvoke(_serviceContext, (client, identificator) =>
                                                                                               client.SendEmailList(new SendEmailListInfo
                                                                                                                    {
                                                                                                                        AccessToken = Cryptography.Sign(identificator.AgentKey, osSignature),
                                                                                                                        AgentKey = identificator.AgentKey,
                                                                                                                        Body = contentMail.Body,
                                                                                                                        EmailType = contentMail.EmailType,
                                                                                                                        OsSignature = osSignature,
                                                                                                                        From = from,
                                                                                                                        Subject = contentMail.Subject,
                                                                                                                        To = contentMail.To,
                                                                                                                        Attachments = contentMail.Attachements?.Select(p => new AttachmentDto
                                                                                                                        {
                                                                                                                            Data = p.FileData,
                                                                                                                            FileName = p.FileName
                                                                                                                        }).ToArray()
                                                                                                                    }));
                // ErrorMessage takes MessageText whatever the status, and ToEmailResultType gets
                // both the status and the message text to choose the result type.
                results.AddRange(resp.Select(info => new SendEmailResult
                                                     {
                                                         Address = info.EmailAddress,
                                                         ErrorMessage = info.MessageText,
                                                         EmailResultType =info.Status.ToEmailResultType(info.MessageText)
                                                     }));
                
            }
            catch (Exception ex)
            {
                // Any failure, from signing through the API call to mapping, ends here.
                Log.Error(ex, "Send");
                // Every address gets FailedRetry, because nothing tells which recipients, if any,
                // were reached.
                results.AddRange(contentMail.To.Select(s => new SendEmailResult
                                                            {
                                                                Address = s,
                                                                EmailResultType = EmailResultType.FailedRetry,
                                                                ErrorMessage = ex.GetFullMessage()
                                                            }));
            }

            Log.Debug("{0}. Return", nameof(Send));
            return results.ToArray();
        }
    }
}
