/*
 * OAuth steps for email: build an authorization URL with an optional state, exchange a code for
 * tokens, refresh them, and look up the user's email.
 */
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.DorneDex.Messages.Data.Job.Email;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.oauth
{
    public interface IEmailOauthHandler
    {
        string GetAuthorizationUrl(IAuthData authData, string state = null);

        EmailOauthTokenInfo ExchangeCodeForTokens(IAuthData authData, string authorizationCode);

        EmailOauthTokenInfo RefreshToken(IAuthData authData, string refreshToken);

        string GetUserEmail(string accessToken);
    }
}
