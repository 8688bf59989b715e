/*
 * Converts a token from the web OAuth2 client into the local token type used by the service's
 * token cache. Only four values are copied: the access token, the creation time, the expiry time
 * and the token type.
 */
using Tortevik.Net.DorneDex.Service.Context;
using LocalTokenInfo = Net.Tortevik.DorneDex.Log.OAuth.TokenInfo;
using WebTokenInfo = Net.Tortevik.DorneDex.Web.Client.OAuth2.TokenInfo;

namespace Tortevik.Net.DorneDex.Service.OAuth2.Ext
{
    internal static class OAuth2TokenExt
    {
        public static LocalTokenInfo ToLocalData(this WebTokenInfo tokenInfo)
        {
            return new LocalTokenInfo
                   {
                       AccessToken = tokenInfo.AccessToken,
                       CreatedAt = tokenInfo.CreatedAt,
                       ExpiresAt = tokenInfo.ExpiresAt,
                       TokenType = tokenInfo.TokenType
                   };
        }
    }
}
