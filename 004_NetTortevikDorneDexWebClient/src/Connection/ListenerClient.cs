/*
 * Serves the two message-listener operations of MessageListenerBase over WCF: checking for
 * messages goes through a quick-listener client, and confirming a checkup goes through the full
 * listener client. Each client is created lazily by its property and is recreated whenever it is
 * missing, Closed or Faulted. Both properties and both reset methods share one lock. When a call
 * throws, its client is discarded through the matching reset method before the exception is
 * rethrown, so the next call starts with a newly created client. Results pass through
 * CheckupResultExt.ToServiceModel both when they are read and when they are confirmed.
 */
using System;
using System.Reflection;
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Net.Tortevik.DorneDex.Web.Client.Listener;
using Net.Tortevik.DorneDex.Web.Client.QuickListener;
using NLog;
using CheckupResult = Net.Tortevik.DorneDex.Web.Client.QuickListener.CheckupResult;
using CheckupResultExt = Net.Tortevik.DorneDex.Web.Client.Model.Ext.CheckupResultExt;
using ICheckupResult = Net.Tortevik.DorneDex.Messages.Client.Core.ICheckupResult;
using ServiceProvider = Net.Tortevik.DorneDex.Web.Client.Model.ServiceProvider;

namespace Net.Tortevik.DorneDex.Web.Client.Connection
{
    public class ListenerClient : MessageListenerBase
    {
        #region Private static properties

        /// <summary>
        /// Each access asks NLog for the current class's logger instead of keeping one in a field.
        /// </summary>
        private static Logger Log
        {
            get => LogManager.GetCurrentClassLogger();
        }

        #endregion

        #region Private fields

        /// <summary>
        /// One lock covers creating and resetting both clients, so rebuilding one client also waits
        /// for any rebuild or reset of the other.
        /// </summary>
        private readonly Object _syncRoot = new Object();

        /// <summary>
        /// Volatile, so the state check in QuickClient, which runs outside the lock, reads the
        /// latest client set by another thread; it is null until first use and after
        /// ResetQuickClient.
        /// </summary>
        private volatile QuickListenerClient _quickClient;

        /// <summary>
        /// Follows the same pattern as _quickClient, for the full listener client that
        /// OnConfirmCheckup uses.
        /// </summary>
        private volatile Listener.ListenerClient _client;

        #endregion


        #region Protected methods

        protected override ICheckupResult OnCheckMessages(String agentKey, String requestTag, Guid sessionId)
        {
            Log.Trace($"{MethodBase.GetCurrentMethod().Name}. Begin. RequestTag: \"{requestTag}\"; SessionId: \"{sessionId}\".");

            ICheckupResult checkupResult;
            // Reading the property creates or replaces the client if it is missing, Closed or
            // Faulted.
            var quickClient = QuickClient;

            try
            {
                var checkupResult2 = quickClient.Check3(agentKey, requestTag, sessionId);
                // A null reply from the service stays null instead of being converted.
                checkupResult = checkupResult2 == null ? null : CheckupResultExt.ToServiceModel (checkupResult2);
            }
            catch (Exception exception)
            {
                Log.Error (exception, $"{MethodBase.GetCurrentMethod().Name}. Error. RequestTag: \"{requestTag}\"; SessionId: \"{sessionId}\".");
                // The client is dropped after any failure, not only when it is in a faulted state,
                // so the next check builds a new one; throw; then rethrows with the original stack
                // trace.
                ResetQuickClient ();
                throw;
            }

            Log.Trace($"{MethodBase.GetCurrentMethod().Name}. Return: \"{checkupResult}\"; SessionId: \"{sessionId}\".");
            return checkupResult;
        }

        protected override void OnConfirmCheckup(String agentGuid, ICheckupResult checkupResult)
        {
            Log.Trace( $"{MethodBase.GetCurrentMethod().Name}. Begin. CheckupResult: \"{checkupResult}\".");

            var client = Client;

            try
            {
                // The caller's result is converted to the service contract type before it is sent.
                client.ConfirmCheck(agentGuid, CheckupResultExt.ToServiceModel(checkupResult));
            }
            catch (Exception exception)
            {
                Log.Error (exception, $"{MethodBase.GetCurrentMethod ().Name}. Error. CheckupResult: \"{checkupResult}\".");
                // As in OnCheckMessages, any failure discards the full client before the exception
                // propagates.
                ResetClient ();
                throw;
            }

            Log.Trace($"{MethodBase.GetCurrentMethod().Name}. Return.");
        }

        #endregion

        #region QuickClient

        /// <summary>
        /// Моментальная копия клиента быстрой проверки сообщений.
        /// </summary>
        protected QuickListenerClient QuickClient
        {
            get
            {
                var clientLocal = _quickClient;
                // This check runs without the lock; any state other than Closed or Faulted, such
                // as Created or Opened, counts as usable, and the existing client is returned.
                if (clientLocal == null || clientLocal.State == System.ServiceModel.CommunicationState.Closed || clientLocal.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    Log.Debug($"{nameof(QuickClient)}. Initializing the client. Client.State: \"{clientLocal?.State}\".");

                    lock (_syncRoot)
                    {
                        if (_quickClient != null)
                        {
                            if (_quickClient.State == System.ServiceModel.CommunicationState.Closed || _quickClient.State == System.ServiceModel.CommunicationState.Faulted)
                            {
                                Log.Debug($"{nameof(QuickClient)}. The client is closed or faulted. Aborting and disposing.");
                                // Abort is used because a graceful close of a Faulted WCF client
                                // throws; after it, Dispose has nothing left to close.
                                _quickClient.Abort();
                                ((IDisposable)_quickClient)?.Dispose();
                            }
                        }

                        _quickClient = ServiceProvider.CreateQuickListenerClient();
                    }

                    Log.Debug($"{nameof(QuickClient)}. The client is initialized.");
                }

                // Returns the field rather than the local copy, so a client created just above is
                // the one returned.
                return _quickClient;
            }
        }

        protected void ResetQuickClient()
        {
            Log.Debug( $"{nameof(ResetQuickClient)}. Begin.");

            lock (_syncRoot)
            {
                if (_quickClient != null)
                {
                    Log.Debug($"{nameof(ResetQuickClient)}. The client is not null. Aborting and disposing.");
                    _quickClient.Abort();
                    ((IDisposable)_quickClient)?.Dispose();

                    // Clearing the field makes the next QuickClient access create a new client.
                    _quickClient = null;
                }
                else
                {
                    Log.Debug($"{nameof(ResetQuickClient)}. The client is null.");
                }
            }

            Log.Debug($"{nameof(ResetQuickClient)}. Return.");
        }

        #endregion QuickClient

        #region Client

        /// <summary>
        /// Моментальная копия клиента проверки сообщений.
        /// </summary>
        protected Listener.ListenerClient Client
        {
            get
            {
                var clientLocal = _client;
                // Uses the same lazy rebuild as QuickClient, with
                // ServiceProvider.CreateListenerClient.
                if (clientLocal == null || clientLocal.State == System.ServiceModel.CommunicationState.Closed || clientLocal.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    Log.Debug($"{nameof(Client)}. Initializing the client. Client.State: \"{clientLocal?.State}\".");

                    lock (_syncRoot)
                    {
                        if (_client != null)
                        {
                            if (_client.State == System.ServiceModel.CommunicationState.Closed || _client.State == System.ServiceModel.CommunicationState.Faulted)
                            {
                                Log.Debug($"{nameof(Client)}. The client is closed or faulted. Aborting and disposing.");
                                _client.Abort();
                                ((IDisposable)_client)?.Dispose();
                            }
                        }

                        _client = ServiceProvider.CreateListenerClient();
                    }

                    Log.Debug($"{nameof(Client)}. The client is initialized.");
                }

                return _client;
            }
        }

        protected void ResetClient()
        {
            Log.Debug( $"{nameof(ResetClient)}. Begin.");

            lock (_syncRoot)
            {
                if (_client != null)
                {
                    Log.Debug($"{nameof(ResetClient)}. The client is not null. Aborting and disposing.");
                    _client.Abort();
                    ((IDisposable)_client)?.Dispose();

                    _client = null;
                }
                else
                {
                    Log.Debug($"{nameof(ResetClient)}. The client is null.");
                }
            }

            Log.Debug($"{nameof(ResetClient)}. Return.");
        }

        #endregion Client
    }
}
