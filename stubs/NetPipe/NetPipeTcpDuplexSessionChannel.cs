// Stand-in for the named-pipe transport under Mono: the client side of a duplex session channel.
// Mono's net.tcp duplex client channel never ends its receive loop on Close: a close waits out
// its whole timeout and then throws TimeoutException. This wrapper hands every call on, and on
// Close aborts the inner channel instead (its sends are synchronous, so what was sent is out).
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DorneDex.Stubs.NetPipe
{
	internal class NetPipeTcpDuplexSessionChannel : ChannelBase, IDuplexSessionChannel
	{
		private readonly IDuplexSessionChannel _inner;

		public NetPipeTcpDuplexSessionChannel(ChannelManagerBase manager, IDuplexSessionChannel inner)
			: base(manager)
		{
			_inner = inner;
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

		// Close aborts: see the top of the file.
		protected override void OnClose(TimeSpan timeout) { _inner.Abort(); }
		protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
		{
			_inner.Abort();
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
