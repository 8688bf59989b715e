/*
 * Disposable email client whose Send returns an array of results for one content.
 */
using System;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email
{
    public interface IEmailClient : IDisposable
    {
        SendEmailResult[] Send(EmailContent contentMail);
    }
}
