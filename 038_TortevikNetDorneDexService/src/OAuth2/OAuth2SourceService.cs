/*
 * Exposes the token cache as a WCF service that runs as a single instance with concurrent calls.
 * Each call is forwarded to one lazily created OAuth2SourceHandler, which passes along the agent
 * key from the service context.
 */
using System;
using System.ServiceModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.OAuth;
using Tortevik.Net.DorneDex.Service.Context;
using TokenInfo = Net.Tortevik.DorneDex.Log.OAuth.TokenInfo;

namespace Tortevik.Net.DorneDex.Service.OAuth2
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Multiple,
                     IncludeExceptionDetailInFaults = true)]
    internal class OAuth2SourceService: IOAuth2Source
    {

        #region Construction

        public OAuth2SourceService(ServiceContext context)
        {
            this._syncRoot = new object();

            this.Context = context ?? throw new ArgumentNullException(nameof(context));
        }
        #endregion

        #region IOAuth2Source Members

        public TokenInfo GetToken(DestinationId destinationId)
        {
            // A null destination id returns null without creating the handler or touching the
            // cache.
            return destinationId != null ? Handler.GetToken(this.Context.AgentIdentificator.AgentKey, destinationId) : null;
        }

        public void ResetToken(DestinationId destinationId)
        {
            Handler.ResetToken(destinationId);
        }
        #endregion

        #region Properties

        public ServiceContext Context { get; }
        #endregion


        #region Members

        private readonly Object _syncRoot;
        private volatile OAuth2SourceHandler _handler;
        #endregion

        #region Helpers

        /// <summary>
        /// Uses double-checked locking on a volatile field, so concurrent first calls create only
        /// one handler and every caller sees the completed instance.
        /// </summary>
        protected OAuth2SourceHandler Handler
        {
            get
            {
                if (_handler == null)
                {
                    lock (_syncRoot)
                    {
                        if (_handler == null)
                        {
                            _handler = new OAuth2SourceHandler(this.Context);
                        }
                    }
                }
                return _handler;
            }
        }
        #endregion
    }
}
