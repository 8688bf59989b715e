// Stand-in for the named-pipe transport under Mono: a transport element of scheme net.pipe that
// hands every channel to the net.tcp transport at the loopback address NetPipeAddressMap gives.
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace DorneDex.Stubs.NetPipe
{
	public class NetPipeTcpTransportBindingElement : TransportBindingElement
	{
		private readonly TcpTransportBindingElement _tcp;

		public NetPipeTcpTransportBindingElement(TcpTransportBindingElement tcp)
			: base(tcp)
		{
			_tcp = tcp;
		}

		public override string Scheme
		{
			get { return NetPipeTcpBinding.PipeScheme; }
		}

		public override BindingElement Clone()
		{
			return new NetPipeTcpTransportBindingElement((TcpTransportBindingElement)_tcp.Clone());
		}

		public override T GetProperty<T>(BindingContext context)
		{
			return _tcp.GetProperty<T>(context);
		}

		public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
		{
			return _tcp.CanBuildChannelFactory<TChannel>(context);
		}

		public override bool CanBuildChannelListener<TChannel>(BindingContext context)
		{
			return _tcp.CanBuildChannelListener<TChannel>(context);
		}

		public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
		{
			return new NetPipeTcpChannelFactory<TChannel>(_tcp.BuildChannelFactory<TChannel>(context), context.Binding);
		}

		public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
		{
			Uri pipeUri = context.ListenUriBaseAddress;
			if (!string.IsNullOrEmpty(context.ListenUriRelativeAddress))
			{
				string text = pipeUri.AbsoluteUri;
				pipeUri = new Uri(text.EndsWith("/", StringComparison.Ordinal) ? pipeUri : new Uri(text + "/"), context.ListenUriRelativeAddress);
			}
			// Mono's TCP transport takes its encoder from the binding's elements: keep them all, with
			// the TCP transport in this element's place.
			var elements = new BindingElementCollection();
			foreach (BindingElement element in context.Binding.Elements)
			{
				elements.Add(element is NetPipeTcpTransportBindingElement ? _tcp : element);
			}
			var binding = new CustomBinding(elements) { Name = context.Binding.Name, Namespace = context.Binding.Namespace };
			var tcpContext = new BindingContext(binding, context.BindingParameters, NetPipeAddressMap.ToTcp(pipeUri), string.Empty, ListenUriMode.Explicit);
			return new NetPipeTcpChannelListener<TChannel>(_tcp.BuildChannelListener<TChannel>(tcpContext));
		}
	}
}
