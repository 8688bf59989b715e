// Stand-in for the named-pipe transport under Mono: the service side of a duplex session channel.
// Mono's service reads the session with two readers: its dispatcher (TryReceive/BeginTryReceive)
// takes the client's calls, and a callback that answers (e.g. the desktop service's
// GetIdentificator) sends its request and then takes the next message with Receive, whatever it
// is. So the callback's answer could go to the dispatcher (dropped) and the client's next call to
// the callback (a wrong reply, and the call never answered). This wrapper reads the session once
// and sorts: a message that relates to another (RelatesTo: an answer) goes to Receive, every other
// to TryReceive.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;

namespace DorneDex.Stubs.NetPipe
{
	internal class NetPipeTcpServerSessionChannel : ChannelBase, IDuplexSessionChannel
	{
		private readonly IDuplexSessionChannel _inner;
		private readonly object _sync = new object();
		private readonly Queue<Message> _answers = new Queue<Message>();
		private readonly Queue<Message> _calls = new Queue<Message>();
		private bool _reading;

		public NetPipeTcpServerSessionChannel(ChannelManagerBase manager, IDuplexSessionChannel inner)
			: base(manager)
		{
			_inner = inner;
			// The service's dispatcher counts its sessions by their Closed and Faulted: follow the inner channel.
			_inner.Faulted += (s, e) => Fault();
			_inner.Closed += (s, e) =>
			{
				if (State == CommunicationState.Opened)
					Abort();
			};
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

		// The callback's side: answers only.
		public Message Receive() { return Receive(DefaultReceiveTimeout); }
		public Message Receive(TimeSpan timeout)
		{
			Message message;
			if (!Next(true, timeout, out message))
				throw new TimeoutException("No answer came in time (NetPipe stand-in).");
			return message;
		}
		public IAsyncResult BeginReceive(AsyncCallback callback, object state) { return BeginReceive(DefaultReceiveTimeout, callback, state); }
		public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state) { return Start(() => Receive(timeout), callback, state); }
		public Message EndReceive(IAsyncResult result) { return ((Task<Message>)result).Result; }

		// The dispatcher's side: the client's calls (and the session's end, a null message).
		public bool TryReceive(TimeSpan timeout, out Message message) { return Next(false, timeout, out message); }
		public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return Start(() => { Message m; return TryReceive(timeout, out m) ? Tuple.Create(m) : null; }, callback, state);
		}
		public bool EndTryReceive(IAsyncResult result, out Message message)
		{
			var received = ((Task<Tuple<Message>>)result).Result;
			message = received?.Item1;
			return received != null;
		}

		public bool WaitForMessage(TimeSpan timeout) { return _inner.WaitForMessage(timeout); }
		public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginWaitForMessage(timeout, callback, state); }
		public bool EndWaitForMessage(IAsyncResult result) { return _inner.EndWaitForMessage(result); }

		// One reader at a time reads the session; what it reads goes to its queue, and the others wait.
		private bool Next(bool answer, TimeSpan timeout, out Message message)
		{
			var deadline = timeout >= TimeSpan.FromDays(1000) ? DateTime.MaxValue : DateTime.UtcNow + timeout;
			while (true)
			{
				lock (_sync)
				{
					while (true)
					{
						var queue = answer ? _answers : _calls;
						if (queue.Count > 0)
						{
							message = queue.Dequeue();
							return true;
						}
						if (!_reading)
						{
							_reading = true;
							break;
						}
						if (!Monitor.Wait(_sync, deadline == DateTime.MaxValue ? Timeout.InfiniteTimeSpan : Remaining(deadline)))
						{
							message = null;
							return false;
						}
					}
				}
				Message read = null;
				var got = false;
				try
				{
					got = _inner.TryReceive(Remaining(deadline), out read);
				}
				finally
				{
					lock (_sync)
					{
						_reading = false;
						if (got)
							(read != null && read.Headers.RelatesTo != null ? _answers : _calls).Enqueue(read);
						Monitor.PulseAll(_sync);
					}
				}
				if (!got)
				{
					message = null;
					return false;
				}
			}
		}

		private static TimeSpan Remaining(DateTime deadline)
		{
			if (deadline == DateTime.MaxValue)
				return TimeSpan.MaxValue;
			var left = deadline - DateTime.UtcNow;
			return left > TimeSpan.Zero ? left : TimeSpan.Zero;
		}

		private static Task<T> Start<T>(Func<T> work, AsyncCallback callback, object state)
		{
			var task = Task.Factory.StartNew(s => work(), state);
			if (callback != null)
				task.ContinueWith(t => callback(t));
			return task;
		}

		protected override void OnOpen(TimeSpan timeout) { _inner.Open(timeout); }
		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginOpen(timeout, callback, state); }
		protected override void OnEndOpen(IAsyncResult result) { _inner.EndOpen(result); }
		protected override void OnClose(TimeSpan timeout) { _inner.Close(timeout); }
		protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginClose(timeout, callback, state); }
		protected override void OnEndClose(IAsyncResult result) { _inner.EndClose(result); }
		protected override void OnAbort() { _inner.Abort(); }
	}
}
