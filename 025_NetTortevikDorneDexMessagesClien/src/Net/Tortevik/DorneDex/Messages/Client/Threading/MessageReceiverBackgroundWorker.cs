/*
 * Internal background worker that fetches messages for a fixed request package through an
 * IMessageReceiver. Each execution computes a tag from the package via the callback and calls the
 * receiver's generic Get. That Get raises GetCompleted and rethrows a NetException failure.
 */
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Net.Tortevik.DorneDex.Messages.Threading;
using System;

namespace Net.Tortevik.DorneDex.Messages.Client.Threading
{
    internal class MessageReceiverBackgroundWorker<TRequest> : 
        NetBackgroundWorkerBase<IMessageReceiver, MessagesPackage>
        where TRequest : IMessageRequestPackage
    {
        public MessageReceiverBackgroundWorker(IMessageReceiver messageReceiver, TRequest requestPackage, Func<TRequest, string> onGetRequestTag,
            int defaultInterval)
            : base(defaultInterval)
        {
            this.Argument = messageReceiver;
            this.RequestPackage = requestPackage;
            this.OnGetRequestTag = onGetRequestTag;
        }

        public TRequest RequestPackage { get; private set; }

        public Func<TRequest, string> OnGetRequestTag { get; private set; }

        protected override MessagesPackage OnExecute(IMessageReceiver argument)
        {
            // The tag is recomputed from the package on every execution, so the callback can vary
            // it between runs.
            string requestTag = this.OnGetRequestTag(this.RequestPackage);
            return this.Argument.Get<TRequest>(this.RequestPackage, requestTag);
        }
    }
}
