// Stand-in for the named-pipe transport under Mono: a client channel factory that keeps the
// net.pipe address as the message's destination and connects to its loopback net.tcp stand-in.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DorneDex.Stubs.NetPipe
{
	internal class NetPipeTcpChannelFactory<TChannel> : ChannelFactoryBase<TChannel>
	{
		private readonly IChannelFactory<TChannel> _inner;

		private volatile bool _closing;

		public NetPipeTcpChannelFactory(IChannelFactory<TChannel> inner, IDefaultCommunicationTimeouts timeouts)
			: base(timeouts)
		{
			_inner = inner;
		}

		public override T GetProperty<T>()
		{
			return _inner.GetProperty<T>() ?? base.GetProperty<T>();
		}

		protected override TChannel OnCreateChannel(EndpointAddress address, Uri via)
		{
			TChannel channel = _inner.CreateChannel(address, NetPipeAddressMap.ToTcp(via ?? address.Uri));
			// Mono's duplex client proxy hangs on Close: the wrapper cuts that wait short.
			var duplex = channel as IDuplexSessionChannel;
			return duplex != null ? (TChannel)(object)new NetPipeTcpDuplexSessionChannel(this, duplex, () => _closing) : channel;
		}

		protected override void OnOpen(TimeSpan timeout)
		{
			_inner.Open(timeout);
		}

		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return _inner.BeginOpen(timeout, callback, state);
		}

		protected override void OnEndOpen(IAsyncResult result)
		{
			_inner.EndOpen(result);
		}

		protected override void OnClose(TimeSpan timeout)
		{
			_closing = true;
			base.OnClose(timeout);
			_inner.Close(timeout);
		}

		protected override void OnAbort()
		{
			_closing = true;
			base.OnAbort();
			_inner.Abort();
		}
	}
}
