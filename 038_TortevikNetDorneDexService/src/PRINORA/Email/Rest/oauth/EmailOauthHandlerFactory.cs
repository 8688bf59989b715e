/*
 * Picks the OAuth handler for an email type. Only EmailType.Gmail is mapped, to a new
 * GmailOauthHandler on each call; any other type throws NotSupportedException, so callers must
 * handle that for non-Gmail accounts.
 */
using System;
using NLog;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.Gmail.oauth;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.oauth
{
    public static class EmailOauthHandlerFactory
    {
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

        public static IEmailOauthHandler CreateHandler(EmailType emailType)
        {
            Log.Debug("{0}. Begin. EmailType: \"{1}\"", nameof(CreateHandler), emailType);

            IEmailOauthHandler r;
            if (emailType == EmailType.Gmail)
            {
                r = new GmailOauthHandler();
            }
            else
            {
                throw new NotSupportedException($"OAuth handler for {emailType} is not supported.");
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(CreateHandler), r);
            return r;
        }
    }
}
