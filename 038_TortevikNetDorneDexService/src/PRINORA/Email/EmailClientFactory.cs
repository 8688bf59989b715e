/*
 * Turns a job's email settings into an IEmailClient, with EmailType choosing between the built-in
 * DorneDex client, Gmail over SMTP, Gmail through a REST client with an OAuth token, or a custom
 * SMTP server. For OAuth, a token given by the caller is used as is. Otherwise the token is read
 * from the per-job store, refreshed through the OAuth handler when it has expired, and saved back
 * before it is returned. Token loading does not throw: it yields the token, the old expired token,
 * or null.
 */
using System;
using System.Linq;
using System.ServiceModel;
using NLog;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.Gmail;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.Gmail.oauth;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.oauth;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using Net.Tortevik.DorneDex.Messages.Data.Job.Email;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email
{
    public static class EmailClientFactory
    {
        /// <summary>
        /// Port used for the Gmail SMTP client; the custom SMTP case takes its port from the
        /// settings instead.
        /// </summary>
        public const ushort DefaultSmtpPort = 465;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// jobId and accessToken are used only for GmailOAuth, and any type without a case throws
        /// InvalidOperationException. Callers in EmailHandler dispose the returned client with
        /// using.
        /// </summary>
        public static IEmailClient CreateEmailClient(EmailAdvancedSettings emailInfo, ServiceContext serviceContext, JobId jobId = null, string accessToken = null)
        {
            switch (emailInfo.EmailType)
            {
                case EmailType.DorneDex:
                    return new DorneDexEmailClient(serviceContext);
                case EmailType.GMail:
                    // The sender address is built from the login by GetGMailFrom, while the raw
                    // login is still passed as the user name. The final true sits in the position
                    // where the custom case passes EnableSsl.
                    return new SmtpClient("smtp.gmail.com", DefaultSmtpPort, 
                        GetGMailFrom(emailInfo.UserName), emailInfo.UserName, emailInfo.Password, true);
                case EmailType.GmailOAuth:
                    // Without a jobId there is no stored token to look up, so one of the two
                    // sources is required.
                    if (jobId == null && string.IsNullOrEmpty(accessToken))
                    {
                        throw new InvalidOperationException("GMail OAuth email client requires either jobId or accessToken.");
                    }
                    
                    // ?? reads the store only when accessToken is null, so an empty string is
                    // passed through unchanged. A null from the loader is handed to
                    // GmailRestClient as the token.
                    var gmailToken = accessToken ?? LoadOAuthAccessToken(serviceContext, jobId, emailInfo.EmailType);
                    return new GmailRestClient(gmailToken);
                case EmailType.SmtpCustom:
                    // When IsActiveAuth is false an empty user name is sent; the password is
                    // passed either way.
                    return new SmtpClient(emailInfo.SmtpMailServer, emailInfo.PortMailServer,
                        emailInfo.FromEmail, emailInfo.IsActiveAuth ? emailInfo.UserName : string.Empty, emailInfo.Password, emailInfo.EnableSsl);
                default:
                    throw new InvalidOperationException($"{nameof(CreateEmailClient)} not supported {nameof(emailInfo.EmailType)} = {emailInfo.EmailType}");
            }
        }

        private static string GetGMailFrom(string login)
        {
            if (!login.Contains("@"))
            {
                return login + "@gmail.com";
            }
            return login;
        }

        /// <summary>
        /// Loads OAuth access token from per-job data store. Refreshes if expired when possible.
        /// Returns null when the OAuth email block / token is absent so the caller can skip this job gracefully.
        /// </summary>
        private static string LoadOAuthAccessToken(ServiceContext context, JobId jobId, EmailType emailType)
        {
            var log = Log;
            try
            {
                EmailOauthTokenInfo tokenInfo = null;

                // The read uses its own short-lived handler; saving a refreshed token opens a
                // second one further down.
                using (var handler = new ContextDatabaseHandler(context.Handler))
                {
                    tokenInfo = handler.Jobs.LoadEmailOauthToken(jobId, emailType);
                }

                if (tokenInfo == null)
                {
                    log.Debug("{0}. OAuth token not found in database. JobId: \"{1}\".",
                              nameof(LoadOAuthAccessToken), jobId);

                    return null;
                }

                // Check if token is expired and try to refresh
                if (tokenInfo.IsExpired())
                {
                    log.Debug("{0}. OAuth token expired. JobId: \"{1}\". Attempting to refresh.",
                              nameof(LoadOAuthAccessToken), jobId);

                    // Without a refresh token the expired access token is discarded and null is
                    // returned. The refresh-failure path below returns the expired token instead.
                    if (string.IsNullOrEmpty(tokenInfo.RefreshToken))
                    {
                        log.Warn("{0}. OAuth refresh token is not available. JobId: \"{1}\". Cannot refresh access token.",
                                 nameof(LoadOAuthAccessToken), jobId);
                        return null;
                    }

                    // Refresh token using OAuth handler
                    try
                    {
                        var oauthHandler = Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.oauth.EmailOauthHandlerFactory.CreateHandler(emailType);
                        
                        GmailOauthAuthData authData = null;
                        // Only a GmailOauthHandler gets auth data. For any other handler type
                        // authData stays null and the refresh is abandoned with null.
                        if (oauthHandler is GmailOauthHandler)
                        {
                            authData = new GmailOauthAuthData();
                        }
                        
                        if (authData == null)
                        {
                            log.Warn("{0}. OAuth auth data not available. JobId: \"{1}\". Cannot refresh token.",
                                     nameof(LoadOAuthAccessToken), jobId);
                            return null;
                        }
                        
                        var refreshedToken = oauthHandler.RefreshToken(authData, tokenInfo.RefreshToken);
                        
                        // A null result or an empty AccessToken counts as failure and returns
                        // null, and the stored token is left as it was.
                        if (refreshedToken == null || string.IsNullOrEmpty(refreshedToken.AccessToken))
                        {
                            log.Warn("{0}. Failed to refresh OAuth token. JobId: \"{1}\".",
                                     nameof(LoadOAuthAccessToken), jobId);
                            return null;
                        }

                        // Save refreshed token to database
                        using (var handler = new ContextDatabaseHandler(context.Handler))
                        {
                            // The stored token is replaced only after a successful refresh. If
                            // this save throws, the inner catch returns the old expired token
                            // rather than null.
                            handler.Jobs.UpdateEmailOauthToken(jobId, refreshedToken);
                        }
                        
                        log.Debug("{0}. OAuth token refreshed and saved. JobId: \"{1}\".",
                                  nameof(LoadOAuthAccessToken), jobId);
                        return refreshedToken.AccessToken;
                    }
                    catch (Exception refreshEx)
                    {
                        log.Warn(refreshEx, "{0}. Failed to refresh OAuth token. JobId: \"{1}\". Using expired token.",
                                 nameof(LoadOAuthAccessToken), jobId);
                        // Return expired token anyway
                        return tokenInfo.AccessToken;
                    }
                }

                return tokenInfo.AccessToken;
            }
            catch (Exception ex)
            {
                // Only failures outside the refresh block, such as the initial database read, land
                // here and yield null.
                log.Warn(ex, "{0}. Failed to load OAuth token from database. JobId: \"{1}\".",
                         nameof(LoadOAuthAccessToken), jobId);
                return null;
            }
        }
    }
}
