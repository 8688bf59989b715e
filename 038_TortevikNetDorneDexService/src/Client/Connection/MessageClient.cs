/*
 * Builds one MessageListenerClient on first access to ListenerClient and hands it the context,
 * identificator and default interval held here. Creation uses a double-checked lock on _syncRoot,
 * so concurrent first readers share one instance. A later change of AgentIdentificator is
 * forwarded to the listener only if the listener already exists. A listener built afterwards reads
 * the current identificator when it is constructed. GenerateRequestTag is the request-tag factory
 * passed to each listener worker.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Net.Tortevik.DorneDex.Tools;

using Tortevik.Net.DorneDex.Service.Context;


using Net.Tortevik.DorneDex.Client.Resources.Data;


namespace Tortevik.Net.DorneDex.Service.Client.Connection
{
    public class MessageClient
    {
        private AgentIdentificator _agentIdentificator;

        private volatile MessageListenerClient _listenerClient;

        private readonly object _syncRoot = new object();

        public MessageClient(ServiceContext serviceContext, AgentIdentificator agentIdentificator, int defaultInterval)
        {
            ServiceContext = serviceContext ?? throw new ArgumentNullException("serviceContext");

            // Goes through the property setter, but no listener exists yet, so the value is only
            // stored here.
            AgentIdentificator = agentIdentificator;

            DefaultInterval = defaultInterval;
        }

#region ServiceContext
        public ServiceContext ServiceContext { get; }
#endregion

#region AgentIdentificator
        public AgentIdentificator AgentIdentificator
        {
            get { return _agentIdentificator; }
            // Assigning the current value does nothing. Only a non-null new value is forwarded to
            // an existing listener.
            internal set
            {
                if (_agentIdentificator != value)
                {
                    if (_agentIdentificator != null)
                    {
                        // dropping previous identificator
                        DropAgentIdentificator();
                    }
                    _agentIdentificator = value;

                    if (_agentIdentificator != null)
                    {
                        // Setting new identificator
                        SetAgentIdentificator(_agentIdentificator);
                    }
                }
            }
        }


        void SetAgentIdentificator(AgentIdentificator agentIdentificator)
        {
            // Reads the volatile field once, so the null check and the assignment act on the same
            // instance.
            var listener = _listenerClient;
            if (listener != null)
            {
                listener.Identificator = agentIdentificator;
            }
        }

        void DropAgentIdentificator()
        {

        }
#endregion

#region DefaultInterval
        public int DefaultInterval { get; }
#endregion

#region ListenerClient
        public MessageListenerClient ListenerClient
        {
            get
            {
                // The first check skips the lock once the listener exists, and the second check
                // inside the lock stops two threads from both creating one.
                if (_listenerClient == null)
                {
                    lock (_syncRoot)
                    {
                        if (_listenerClient == null)
                        {
                            _listenerClient = new MessageListenerClient(ServiceContext, AgentIdentificator, DefaultInterval);
                        }
                    }
                }

                return _listenerClient;
            }
        }
#endregion

#region RequestTag
        /// <summary>
        /// Passed as a method group to each MessageListenerBackgroundWorker, which calls it to get
        /// a random tag for its requests.
        /// </summary>
        public static string GenerateRequestTag() => StringTools.GenerateRandomString();
#endregion
    }
}
