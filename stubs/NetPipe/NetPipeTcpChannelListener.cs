// Stand-in for the named-pipe transport under Mono: the service side's channel listener, handing on
// to the net.tcp listener and giving the service each accepted duplex session channel wrapped in
// NetPipeTcpServerSessionChannel (see there).
using System;
using System.ServiceModel.Channels;

namespace DorneDex.Stubs.NetPipe
{
	internal class NetPipeTcpChannelListener<TChannel> : ChannelListenerBase<TChannel> where TChannel : class, IChannel
	{
		private readonly IChannelListener<TChannel> _inner;

		public NetPipeTcpChannelListener(IChannelListener<TChannel> inner)
		{
			_inner = inner;
		}

		public override Uri Uri { get { return _inner.Uri; } }

		public override T GetProperty<T>()
		{
			return _inner.GetProperty<T>() ?? base.GetProperty<T>();
		}

		private TChannel Wrap(TChannel channel)
		{
			var duplex = channel as IDuplexSessionChannel;
			return duplex != null ? (TChannel)(object)new NetPipeTcpServerSessionChannel(this, duplex) : channel;
		}

		protected override TChannel OnAcceptChannel(TimeSpan timeout) { return Wrap(_inner.AcceptChannel(timeout)); }
		protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state) { return _inner.BeginAcceptChannel(timeout, callback, state); }
		protected override TChannel OnEndAcceptChannel(IAsyncResult result) { return Wrap(_inner.EndAcceptChannel(result)); }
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
