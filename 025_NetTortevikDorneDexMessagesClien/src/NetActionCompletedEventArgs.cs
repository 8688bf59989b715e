/*
 * Event args reporting how an action ended: success with its result, or failure with a
 * NetException and, optionally, the result it was working on. The keyed and id variants add the
 * agent key the action ran for. Each offers static Raise helpers that do nothing without a handler
 * and otherwise build the args and call the handler synchronously. Setters are internal, so only
 * this assembly can change the outcome after construction, as MessageSenderBase does when marking
 * a background send failed.
 */
using System;
using Net.Tortevik.DorneDex.Messages.Core;


namespace Net.Tortevik.DorneDex.Messages.Client.Core
{


    /// <summary>
    /// Either constructor fixes ActionResult: success args leave Error null, and failure args leave
    /// Result at its default.
    /// </summary>
    public class NetActionCompletedEventArgs<TResult> : EventArgs
    {
        public NetActionCompletedEventArgs(TResult result)
        {
            ActionResult = NetActionResult.Success;
            Result = result;
        }

        /// <summary>
        /// Result stays default(TResult), null for reference types, unless a subclass's
        /// three-argument constructor sets it afterwards.
        /// </summary>
        public NetActionCompletedEventArgs(NetException exception)
        {
            ActionResult = NetActionResult.Failed;
            Error = exception;
        }


        public NetActionResult ActionResult { get; internal set; }

        public NetException Error { get; internal set; }

        public TResult Result { get; internal set; }
    }


    /// <summary>
    /// Adds the agent key the action ran for to the base outcome.
    /// </summary>
    public class NetKeyActionCompletedEventArgs<TResult> : NetActionCompletedEventArgs<TResult>
    {
        public NetKeyActionCompletedEventArgs(string agentKey, TResult result)
            : base(result)
        {
            AgentKey = agentKey;
        }

        public NetKeyActionCompletedEventArgs(string agentKey, NetException exception)
            : base(exception)
        {
            AgentKey = agentKey;
        }

        /// <summary>
        /// Chains through the failure constructor, so ActionResult is Failed, and then also records
        /// the result; a handler can then see which messages a failed send held.
        /// </summary>
        public NetKeyActionCompletedEventArgs(string agentKey, TResult result, NetException exception)
            : this(agentKey, exception)
        {
            Result = result;
        }


        public string AgentKey { get; internal set; }


        /// <summary>
        /// Raises args that were already built, as MessageSenderBase does with the args returned
        /// from its worker.
        /// </summary>
        internal static void Raise(
            object sender, EventHandler<NetKeyActionCompletedEventArgs<TResult>> handler,
            NetKeyActionCompletedEventArgs<TResult> e)
        {
            // The event is passed in as a parameter, so the null check and the call use the same
            // delegate even if a subscriber leaves in between.
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        internal static void Raise(
            object sender, EventHandler<NetKeyActionCompletedEventArgs<TResult>> handler,
            string agentKey, TResult result)
        {
            // Args are allocated only when someone subscribes.
            if (handler != null)
            {
                var eventArgs =
                    new NetKeyActionCompletedEventArgs<TResult>(agentKey, result);
                handler(sender, eventArgs);
            }
        }

        /// <summary>
        /// The factory runs only when a handler exists, so the result is not computed otherwise;
        /// Send relies on this to skip building its one-element array.
        /// </summary>
        internal static void Raise(
            object sender, EventHandler<NetKeyActionCompletedEventArgs<TResult>> handler,
            string agentKey, Func<TResult> func)
        {
            if (handler != null)
            {
                TResult result = func();
                var eventArgs =
                    new NetKeyActionCompletedEventArgs<TResult>(agentKey, result);
                handler(sender, eventArgs);
            }
        }

        /// <summary>
        /// Failure without a result; Result stays default.
        /// </summary>
        internal static void Raise(
            object sender, EventHandler<NetKeyActionCompletedEventArgs<TResult>> handler,
            string agentKey, NetException exception)
        {
            if (handler != null)
            {
                var eventArgs =
                    new NetKeyActionCompletedEventArgs<TResult>(agentKey, exception);
                handler(sender, eventArgs);
            }
        }

        /// <summary>
        /// Failure that also carries the result the action was working on.
        /// </summary>
        internal static void Raise(
            object sender, EventHandler<NetKeyActionCompletedEventArgs<TResult>> handler,
            string agentKey, TResult result, NetException exception)
        {
            if (handler != null)
            {
                var eventArgs =
                    new NetKeyActionCompletedEventArgs<TResult>(
                        agentKey, result, exception);
                handler(sender, eventArgs);
            }
        }

        /// <summary>
        /// Lazy failure form: the factory runs only when a handler is attached.
        /// </summary>
        internal static void Raise(
            object sender, EventHandler<NetKeyActionCompletedEventArgs<TResult>> handler,
            string agentKey, Func<TResult> func, NetException exception)
        {
            if (handler != null)
            {
                TResult result = func();
                var eventArgs =
                    new NetKeyActionCompletedEventArgs<TResult>(
                        agentKey, result, exception);
                handler(sender, eventArgs);
            }
        }
    }


    /// <summary>
    /// Same shape as the keyed args and stores AgentKey the same way; it has no factory-based
    /// Raise, so the result must be built before calling.
    /// </summary>
    public class NetIdActionCompletedEventArgs<TResult> : NetActionCompletedEventArgs<TResult>
    {
        public NetIdActionCompletedEventArgs(string agentKey, TResult result)
            : base(result)
        {
            AgentKey = agentKey;
        }

        public NetIdActionCompletedEventArgs(string agentKey, NetException error)
            : base(error)
        {
            AgentKey = agentKey;
        }

        /// <summary>
        /// Like the keyed variant: ActionResult is Failed, and the result is kept alongside the
        /// error.
        /// </summary>
        public NetIdActionCompletedEventArgs(string agentKey, TResult result, NetException exception)
            : this(agentKey, exception)
        {
            Result = result;
        }


        public string AgentKey { get; internal set; }


        /// <summary>
        /// Raises prebuilt args; a null handler is skipped.
        /// </summary>
        internal static void Raise(
            object sender, EventHandler<NetIdActionCompletedEventArgs<TResult>> handler,
            NetIdActionCompletedEventArgs<TResult> e)
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        internal static void Raise(
            object sender, EventHandler<NetIdActionCompletedEventArgs<TResult>> handler,
            string agentKey, TResult result)
        {
            if (handler != null)
            {
                var eventArgs =
                    new NetIdActionCompletedEventArgs<TResult>(agentKey, result);
                handler(sender, eventArgs);
            }
        }

        internal static void Raise(
            object sender, EventHandler<NetIdActionCompletedEventArgs<TResult>> handler,
            string agentKey, NetException exception)
        {
            if (handler != null)
            {
                var eventArgs =
                    new NetIdActionCompletedEventArgs<TResult>(agentKey, exception);
                handler(sender, eventArgs);
            }
        }

        internal static void Raise(
            object sender, EventHandler<NetIdActionCompletedEventArgs<TResult>> handler,
            string agentKey, TResult result, NetException exception)
        {
            if (handler != null)
            {
                var eventArgs =
                    new NetIdActionCompletedEventArgs<TResult>(
                        agentKey, result, exception);
                handler(sender, eventArgs);
            }
        }
    }


}
