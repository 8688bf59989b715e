/*
 * Serves OAuth tokens per destination through a process-wide memory cache. GetToken first looks up
 * the cache. On a miss, or when the cached token is considered expired, it refreshes the token
 * through OAuth2LocalHandler. If that yields nothing and the service is not in local mode, it asks
 * the remote OAuth2 web client. Any token obtained is cached with an expiry derived from its
 * ExpiresAt. ResetToken removes the entry so the next GetToken regenerates it.
 */
using System;
using System.Runtime.Caching;
using System.ServiceModel;
using NLog;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Tortevik.Net.DorneDex.Service.Context;
using LocalTokenInfo = Net.Tortevik.DorneDex.Log.OAuth.TokenInfo;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model;
using Net.Tortevik.DorneDex.Web.Client.OAuth2;
using Tortevik.Net.DorneDex.Service.OAuth2.Ext;

namespace Tortevik.Net.DorneDex.Service.OAuth2
{
    internal class OAuth2SourceHandler
    {
        #region Members

        /// <summary>
        /// Gives one cache entry per destination. GetToken and ResetToken must format the key
        /// identically, or a reset would miss the entry.
        /// </summary>
        protected const string CacheItemKeyFormat = "dst#{0}/oauth/token";
        #endregion

        #region Construction

        public OAuth2SourceHandler(ServiceContext context)
        {
            this.Context = context ?? throw new ArgumentNullException(nameof(context));
            // MemoryCache.Default is shared across the process, so all handler instances see the
            // same cached tokens.
            Cache = MemoryCache.Default;
        }
        #endregion

        #region Properties

        private ServiceContext Context { get; }
        #endregion

        #region Methods

        public LocalTokenInfo GetToken(string agentKey, DestinationId destinationId)
        {
            return GetToken(this, agentKey, destinationId, this.Context);
        }

        private static LocalTokenInfo GetToken(OAuth2SourceHandler handler, string agentKey, DestinationId destinationId, ServiceContext context)
        {
            // Takes all of its inputs as parameters. It returns the new token or null, and caches
            // only a non-null token.
            LocalTokenInfo GenerateToken(OAuth2SourceHandler sourceHandler, string key, DestinationId id, ServiceContext serviceContext, string cacheKey, MemoryCache memoryCache)
            {
                var tokenLogger = Log;
                tokenLogger.Debug($"{nameof(GenerateToken)}. Begin.");

                // First try getting a token locally.
                var newToken = OAuth2LocalHandler.RefreshToken(serviceContext.Handler, id);

                // If not found and the service is not running in local mode - request it from the external service.
                if (newToken == null && !serviceContext.IsLocal)
                {
                    // The remote lookup uses the agent key and the destination's global id. A null
                    // response leaves newToken null.
                    var externalTokenInfo = WcfExtensions.UsingF(sourceHandler.CreateClient, (OAuth2Client client) => client.GetTokenInfo(key, id.GlobalId), true, 3);
                    newToken = externalTokenInfo?.ToLocalData();
                }

                // A null token is not cached, so every later GetToken for that destination tries
                // again.
                if (newToken != null)
                {
                    var createdAt = DateTime.UtcNow;
                    var cache = DateTimeOffset.Now;
                    tokenLogger.Debug($"{nameof(GenerateToken)}. Received a new token. " +
                                       $@"CreatedAt: ""{newToken.CreatedAt}""; ExpiresAt: ""{newToken.ExpiresAt}""; TokenType: ""{newToken.TokenType}""; UtcNow: ""{createdAt}""; Now: ""{cache}"".");

                    // For example, a token expiring 60 minutes after createdAt gets a 50-minute
                    // cache lifetime. A token with no ExpiresAt is cached for 30 minutes.
                    var relExpires = newToken.ExpiresAt.HasValue
                                        ? (newToken.ExpiresAt.Value - createdAt).Add(new TimeSpan(0, 0, -10, 0))
                                        : new TimeSpan(0, 0, 30, 0);

                    var absExpires = cache.Add(relExpires);
                    tokenLogger.Debug($"{nameof(GenerateToken)}. Setting token to local memory cache. Offset: \"{absExpires}\"; Expiration: \"{relExpires}\".");

                    memoryCache.Set(cacheKey, newToken, absExpires);
                }

                tokenLogger.Debug($"{nameof(GenerateToken)}. Return: \"{newToken}\".");
                return newToken;
            }

            var logger = Log;
            logger.Debug($"{nameof(GetToken)}. Begin. DestinationId: \"{destinationId}\".");

            LocalTokenInfo tokenInfo;

            try
            {
                var cacheInstance = handler.Cache;
                var cacheKey = String.Format(CacheItemKeyFormat, destinationId);

                logger.Debug($"{nameof(GetToken)}. Getting a token from local memory cache.");
                // The "as" cast returns null both for a missing key and for an entry of another
                // type, and both cases regenerate the token.
                tokenInfo = cacheInstance[cacheKey] as LocalTokenInfo;

                if (tokenInfo == null)
                {
                    logger.Debug($"{nameof(GetToken)}. Token not found.");
                    tokenInfo = GenerateToken(handler, agentKey, destinationId, context, cacheKey, cacheInstance);
                }
                else
                {
                    var utcNow = DateTime.UtcNow;
                    logger.Debug($"{nameof(GetToken)}. Found a token. ExpiresAt: \"{tokenInfo.ExpiresAt}\"; UtcNow: \"{utcNow}\".");
                    
                    if (tokenInfo.ExpiresAt != null)
                    {
                        // Regenerates only when ExpiresAt is more than ten minutes before now.
                        // With ExpiresAt at 12:00, a check at 12:05 keeps the token and a check at
                        // 12:11 regenerates it.
                        if (tokenInfo.ExpiresAt.Value < utcNow.AddMinutes(-10))
                        {
                            tokenInfo = GenerateToken(handler, agentKey, destinationId, context, cacheKey, cacheInstance);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(GetToken));
                // A provider error whose message starts with invalid_grant, in any case, is
                // rethrown as a CommunicationException with a fixed message and the original as
                // inner exception. All other errors are rethrown unchanged.
                if (!String.IsNullOrEmpty(e.Message) && e.Message.StartsWith("invalid_grant", StringComparison.OrdinalIgnoreCase))
                {
                    throw new CommunicationException("PSB:invalid_grant", e);
                }
                throw;
            }

            logger.Debug($"{nameof(GetToken)}. Return: \"{tokenInfo}\".");
            return tokenInfo;
        }

        public void ResetToken(DestinationId destinationId)
        {
            var logger = Log;
            logger.Debug($"{nameof(ResetToken)}. DestinationId: \"{destinationId}\".");

            var cacheKey = String.Format(CacheItemKeyFormat, destinationId);
            // Removing an absent key is harmless. The next GetToken for this destination misses
            // the cache and generates a fresh token.
            Cache.Remove(cacheKey);

            logger.Debug($"{nameof(ResetToken)}. Return.");
        }
        #endregion

        #region Helpers

        protected MemoryCache Cache { get; }

        /// <summary>
        /// Passed as a factory to the WCF helper in GenerateToken, so each remote lookup gets a
        /// client from ServiceProvider.
        /// </summary>
        protected OAuth2Client CreateClient()
        {
            return ServiceProvider.CreateOAuth2Client();
        }

        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
        #endregion
    }
}
