// Stand-in for the named-pipe transport under Mono: a duplex session channel, both sides.
// Mono's client proxy of a duplex contract (DuplexClientRuntimeChannel) never finishes Close: after
// closing this channel it waits for its receive loop on handles that nothing sets, for the whole
// close timeout, and then throws TimeoutException (and a later Close, as Dispose makes after an
// Abort, waits again for the default close timeout). This wrapper hands every call on and closes
// the inner channel as asked (which flushes and ends quickly); when Mono's duplex proxy closes it
// (seen on the call stack), it then throws that TimeoutException at once,
// before the proxy starts waiting, and keeps reporting Opened to the proxy so that each later
// Close of the proxy reaches it and ends the same way at once.
// On the service's side (the channels NetPipeTcpChannelListener accepts) it keeps a callback's
// answer apart from the app's requests, as the named-pipe transport does: Mono's callback proxy
// sends its request and then takes the next message of this same channel (Receive), while the
// service's dispatcher receives on it too (TryReceive), so either could get the app's answer or the
// app's next request. Here one caller at a time reads the inner channel; a message that answers
// (RelatesTo) is kept for the Receive of the thread that sent that request, any other for the
// dispatcher. On both sides one message at a time is written (Mono's frame writer is not shared safely).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;

namespace DorneDex.Stubs.NetPipe
{
	internal class NetPipeTcpDuplexSessionChannel : ChannelBase, IDuplexSessionChannel, ICommunicationObject
	{
		private readonly IDuplexSessionChannel _inner;

		private readonly Func<bool> _isFactoryClosing;

		private volatile bool _closedByProxy;

		private readonly bool _correlate;

		private readonly object _sendLock = new object();

		private readonly object _receiveLock = new object();

		private readonly Queue<Message> _requests = new Queue<Message>();

		private readonly Dictionary<UniqueId, Message> _replies = new Dictionary<UniqueId, Message>();

		private bool _reading;

		private bool _ended;

		// The request the current thread sent last, and on which channel.
		[ThreadStatic]
		private static NetPipeTcpDuplexSessionChannel _sender;

		[ThreadStatic]
		private static UniqueId _sentId;

		private delegate bool TryReceiveCall(TimeSpan timeout, out Message message);

		// The proxy closes this channel only while it reports Opened.
		CommunicationState ICommunicationObject.State
		{
			get { return _closedByProxy ? CommunicationState.Opened : State; }
		}

		public NetPipeTcpDuplexSessionChannel(ChannelManagerBase manager, IDuplexSessionChannel inner, Func<bool> isFactoryClosing, bool correlate = false)
			: base(manager)
		{
			_inner = inner;
			_isFactoryClosing = isFactoryClosing;
			_correlate = correlate;
		}

		public IDuplexSession Session { get { return _inner.Session; } }
		public EndpointAddress LocalAddress { get { return _inner.LocalAddress; } }
		public EndpointAddress RemoteAddress { get { return _inner.RemoteAddress; } }
		public Uri Via { get { return _inner.Via; } }

		public override T GetProperty<T>()
		{
			return _inner.GetProperty<T>() ?? base.GetProperty<T>();
		}

		public void Send(Message message) { Send(message, DefaultSendTimeout); }
		public void Send(Message message, TimeSpan timeout)
		{
			if (_correlate)
			{
				_sender = this;
				_sentId = message.Headers.MessageId;
			}
			lock (_sendLock)
			{
				_inner.Send(message, timeout);
			}
		}
		public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state) { return _inner.BeginSend(message, callback, state); }
		public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginSend(message, timeout, callback, state); }
		public void EndSend(IAsyncResult result) { _inner.EndSend(result); }

		public Message Receive() { return Receive(DefaultReceiveTimeout); }
		public Message Receive(TimeSpan timeout)
		{
			if (!_correlate)
				return _inner.Receive(timeout);
			// Mono's callback proxy: the answer to the request this thread sent last.
			var id = _sender == this ? _sentId : null;
			_sender = null;
			Message message;
			if (!Take(id, timeout, out message))
				throw new TimeoutException();
			return message;
		}
		public IAsyncResult BeginReceive(AsyncCallback callback, object state) { return BeginReceive(DefaultReceiveTimeout, callback, state); }
		public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state) { return _correlate ? new Func<TimeSpan, Message>(Receive).BeginInvoke(timeout, callback, state) : _inner.BeginReceive(timeout, callback, state); }
		public Message EndReceive(IAsyncResult result) { return _correlate ? ((Func<TimeSpan, Message>)((System.Runtime.Remoting.Messaging.AsyncResult)result).AsyncDelegate).EndInvoke(result) : _inner.EndReceive(result); }
		public bool TryReceive(TimeSpan timeout, out Message message) { return _correlate ? Take(null, timeout, out message) : _inner.TryReceive(timeout, out message); }
		public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state) { return _correlate ? new TryReceiveCall(TryReceive).BeginInvoke(timeout, out _, callback, state) : _inner.BeginTryReceive(timeout, callback, state); }
		public bool EndTryReceive(IAsyncResult result, out Message message)
		{
			if (!_correlate)
				return _inner.EndTryReceive(result, out message);
			return ((TryReceiveCall)((System.Runtime.Remoting.Messaging.AsyncResult)result).AsyncDelegate).EndInvoke(out message, result);
		}

		// The next request (id null) or the answer to request id, reading the inner channel when no
		// other caller does; false once the session ended or the time is up.
		private bool Take(UniqueId id, TimeSpan timeout, out Message message)
		{
			var clock = Stopwatch.StartNew();
			while (true)
			{
				TimeSpan left;
				lock (_receiveLock)
				{
					message = null;
					if (id == null ? _requests.Count > 0 : _replies.TryGetValue(id, out message))
					{
						if (id == null)
							message = _requests.Dequeue();
						else
							_replies.Remove(id);
						return true;
					}
					left = timeout == TimeSpan.MaxValue ? timeout : timeout - clock.Elapsed;
					if (_ended || left <= TimeSpan.Zero)
						return false;
					if (_reading)
					{
						Monitor.Wait(_receiveLock, left.TotalMilliseconds > int.MaxValue ? Timeout.Infinite : (int)left.TotalMilliseconds);
						continue;
					}
					_reading = true;
				}
				Message received = null;
				bool got = false, returned = false;
				try
				{
					got = _inner.TryReceive(left, out received);
					returned = true;
				}
				finally
				{
					lock (_receiveLock)
					{
						_reading = false;
						if (got && received != null)
						{
							if (received.Headers.RelatesTo != null)
								_replies[received.Headers.RelatesTo] = received;
							else
								_requests.Enqueue(received);
						}
						else if (returned)
						{
							// Mono's TCP channel answers false only at the session's end (a timeout throws).
							_ended = true;
						}
						Monitor.PulseAll(_receiveLock);
					}
				}
			}
		}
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
