/*
 * Background worker that runs a message checkup for one agent through an IMessageListener. Each
 * execution asks the supplied callbacks for the current request tag and session id, and calls
 * Check only when a session id is available; otherwise it yields null. The interval is handed to
 * the base class.
 */
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Net.Tortevik.DorneDex.Messages.Threading;
using System;

namespace Net.Tortevik.DorneDex.Messages.Client.Threading
{
    public class MessageListenerBackgroundWorker : 
        NetBackgroundWorkerBase<IMessageListener, ICheckupResult>
    {
        public MessageListenerBackgroundWorker(
            string agentKey, IMessageListener messageListener, 
            Func<string> onGetRequestTag, Func<Guid?> onGetSessionId, 
            int defaultInterval) : 
            base(defaultInterval)
        {
            this.AgentKey = agentKey;
            this.Argument = messageListener;
            // Both callbacks are required because OnExecute calls them on every execution.
            this.OnGetRequestTag = onGetRequestTag ?? throw new ArgumentNullException("onGetRequestTag");
            this.OnGetSessionId = onGetSessionId ?? throw new ArgumentNullException("onGetSessionId");
        }

        public string AgentKey { get; }

        public Func<string> OnGetRequestTag { get; }

        public Func<Guid?> OnGetSessionId { get; }

        protected override ICheckupResult OnExecute(IMessageListener argument)
        {
            string requestTag = this.OnGetRequestTag();
            Guid? sessionId = this.OnGetSessionId();
            // No session means no checkup: null is returned without calling Check.
            if (sessionId != null)
            {
                return argument.Check(this.AgentKey, requestTag, sessionId.Value);
            }
            return null;
        }
    }
}
