// Stand-in for the named-pipe transport under Mono: the service's side of the duplex session
// channels. Hands each channel the net.tcp listener accepts on in a NetPipeTcpDuplexSessionChannel
// that keeps a callback's answer apart from the app's requests (see there), and keeps the
// connections that Mono's listener accepts after one whose client has gone (see Wrap).
using System;
using System.Collections;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DorneDex.Stubs.NetPipe
{
	internal class NetPipeTcpChannelListener : ChannelListenerBase<IDuplexSessionChannel>
	{
		private readonly IChannelListener<IDuplexSessionChannel> _inner;

		public NetPipeTcpChannelListener(IChannelListener<IDuplexSessionChannel> inner, IDefaultCommunicationTimeouts timeouts)
			: base(timeouts)
		{
			_inner = inner;
		}

		public override Uri Uri
		{
			get { return _inner.Uri; }
		}

		public override T GetProperty<T>()
		{
			return _inner.GetProperty<T>() ?? base.GetProperty<T>();
		}

		// Mono's TCP listener keeps every channel it accepted until it closes, and before it hands on the
		// next connection it reads the peer address of each: one whose client has gone (or the list
		// changing meanwhile) throws there, and the new connection is dropped unanswered, its client
		// waiting for ever for the preamble's answer. The dispatcher closes the channels itself, so
		// none is kept in that list.
		private IDuplexSessionChannel Wrap(IDuplexSessionChannel channel)
		{
			if (channel == null)
				return null;
			(_inner.GetType().GetField("accepted_channels", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(_inner) as IList)?.Remove(channel);
			return new NetPipeTcpDuplexSessionChannel(this, channel, () => true, true);
		}

		protected override IDuplexSessionChannel OnAcceptChannel(TimeSpan timeout) { return Wrap(_inner.AcceptChannel(timeout)); }
		protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginAcceptChannel(timeout, callback, state); }
		protected override IDuplexSessionChannel OnEndAcceptChannel(IAsyncResult result) { return Wrap(_inner.EndAcceptChannel(result)); }
		protected override bool OnWaitForChannel(TimeSpan timeout) { return _inner.WaitForChannel(timeout); }
		protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginWaitForChannel(timeout, callback, state); }
		protected override bool OnEndWaitForChannel(IAsyncResult result) { return _inner.EndWaitForChannel(result); }

		protected override void OnOpen(TimeSpan timeout) { _inner.Open(timeout); }
		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginOpen(timeout, callback, state); }
		protected override void OnEndOpen(IAsyncResult result) { _inner.EndOpen(result); }
		protected override void OnClose(TimeSpan timeout) { _inner.Close(timeout); }
		protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginClose(timeout, callback, state); }
		protected override void OnEndClose(IAsyncResult result) { _inner.EndClose(result); }
		protected override void OnAbort() { _inner.Abort(); }
	}
}
