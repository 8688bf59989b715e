// Stand-in for the named-pipe transport under Mono: the client side of a duplex session channel.
// Mono's client proxy of a duplex contract (DuplexClientRuntimeChannel) never finishes Close: after
// closing this channel it waits for its receive loop on handles that nothing sets, for the whole
// close timeout, and then throws TimeoutException (and a later Close, as Dispose makes after an
// Abort, waits again for the default close timeout). This wrapper hands every call on and closes
// the inner channel as asked (which flushes and ends quickly); when Mono's duplex proxy closes it
// (seen on the call stack), it then throws that TimeoutException at once,
// before the proxy starts waiting, and keeps reporting Opened to the proxy so that each later
// Close of the proxy reaches it and ends the same way at once.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DorneDex.Stubs.NetPipe
{
	internal class NetPipeTcpDuplexSessionChannel : ChannelBase, IDuplexSessionChannel, ICommunicationObject
	{
		private readonly IDuplexSessionChannel _inner;

		private readonly Func<bool> _isFactoryClosing;

		private volatile bool _closedByProxy;

		// The proxy closes this channel only while it reports Opened.
		CommunicationState ICommunicationObject.State
		{
			get { return _closedByProxy ? CommunicationState.Opened : State; }
		}

		public NetPipeTcpDuplexSessionChannel(ChannelManagerBase manager, IDuplexSessionChannel inner, Func<bool> isFactoryClosing)
			: base(manager)
		{
			_inner = inner;
			_isFactoryClosing = isFactoryClosing;
		}

		public IDuplexSession Session { get { return _inner.Session; } }
		public EndpointAddress LocalAddress { get { return _inner.LocalAddress; } }
		public EndpointAddress RemoteAddress { get { return _inner.RemoteAddress; } }
		public Uri Via { get { return _inner.Via; } }

		public override T GetProperty<T>()
		{
			return _inner.GetProperty<T>() ?? base.GetProperty<T>();
		}

		public void Send(Message message) { _inner.Send(message); }
		public void Send(Message message, TimeSpan timeout) { _inner.Send(message, timeout); }
		public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state) { return _inner.BeginSend(message, callback, state); }
		public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginSend(message, timeout, callback, state); }
		public void EndSend(IAsyncResult result) { _inner.EndSend(result); }

		public Message Receive() { return _inner.Receive(); }
		public Message Receive(TimeSpan timeout) { return _inner.Receive(timeout); }
		public IAsyncResult BeginReceive(AsyncCallback callback, object state) { return _inner.BeginReceive(callback, state); }
		public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginReceive(timeout, callback, state); }
		public Message EndReceive(IAsyncResult result) { return _inner.EndReceive(result); }
		public bool TryReceive(TimeSpan timeout, out Message message) { return _inner.TryReceive(timeout, out message); }
		public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginTryReceive(timeout, callback, state); }
		public bool EndTryReceive(IAsyncResult result, out Message message) { return _inner.EndTryReceive(result, out message); }
		public bool WaitForMessage(TimeSpan timeout) { return _inner.WaitForMessage(timeout); }
		public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginWaitForMessage(timeout, callback, state); }
		public bool EndWaitForMessage(IAsyncResult result) { return _inner.EndWaitForMessage(result); }

		protected override void OnOpen(TimeSpan timeout) { _inner.Open(timeout); }
		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginOpen(timeout, callback, state); }
		protected override void OnEndOpen(IAsyncResult result) { _inner.EndOpen(result); }

		// See the top of the file.
		protected override void OnClose(TimeSpan timeout)
		{
			if (!_closedByProxy)
			{
				try
				{
					_inner.Close(timeout);
				}
				catch (Exception)
				{
					_inner.Abort();
					throw;
				}
			}
			if (!_isFactoryClosing() && IsClosedByDuplexProxy())
			{
				_closedByProxy = true;
				throw new TimeoutException("Mono's duplex client proxy can't finish closing; its channel is closed (NetPipe stand-in).");
			}
		}
		// Mono's duplex proxy (System.ServiceModel.MonoInternal.DuplexClientRuntimeChannel) is the caller.
		private static bool IsClosedByDuplexProxy()
		{
			foreach (var frame in new System.Diagnostics.StackTrace(2, false).GetFrames() ?? new System.Diagnostics.StackFrame[0])
				if (frame.GetMethod()?.DeclaringType?.Name == "DuplexClientRuntimeChannel")
					return true;
			return false;
		}

		protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
		{
			OnClose(timeout);
			var done = new CompletedResult(state);
			callback?.Invoke(done);
			return done;
		}
		protected override void OnEndClose(IAsyncResult result) { }
		protected override void OnAbort() { _inner.Abort(); }

		private sealed class CompletedResult : IAsyncResult
		{
			public CompletedResult(object state) { AsyncState = state; }
			public object AsyncState { get; }
			public System.Threading.WaitHandle AsyncWaitHandle { get { return new System.Threading.ManualResetEvent(true); } }
			public bool CompletedSynchronously { get { return true; } }
			public bool IsCompleted { get { return true; } }
		}
	}
}
