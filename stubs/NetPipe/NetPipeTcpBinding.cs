// Stand-in for NetNamedPipeBinding under Mono, whose WCF has no working named-pipe transport:
// carries the same net.pipe://localhost/... addresses and contracts over net.tcp on loopback
// (see NetPipeAddressMap for the port).
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace DorneDex.Stubs.NetPipe
{
	public class NetPipeTcpBinding : Binding
	{
		public const string PipeScheme = "net.pipe";

		public NetPipeTcpBinding()
		{
			MaxReceivedMessageSize = 65536;
			ReaderQuotas = new XmlDictionaryReaderQuotas();
		}

		public long MaxReceivedMessageSize { get; set; }

		public XmlDictionaryReaderQuotas ReaderQuotas { get; set; }

		public override string Scheme
		{
			get { return PipeScheme; }
		}

		public override BindingElementCollection CreateBindingElements()
		{
			var tcp = new NetTcpBinding(SecurityMode.None)
			{
				MaxReceivedMessageSize = MaxReceivedMessageSize,
				MaxBufferSize = (int)Math.Min(int.MaxValue, MaxReceivedMessageSize),
				OpenTimeout = OpenTimeout,
				CloseTimeout = CloseTimeout,
				SendTimeout = SendTimeout,
				ReceiveTimeout = ReceiveTimeout
			};
			ReaderQuotas.CopyTo(tcp.ReaderQuotas);
			var elements = new BindingElementCollection();
			foreach (BindingElement element in tcp.CreateBindingElements())
			{
				var transport = element as TcpTransportBindingElement;
				elements.Add(transport != null ? new NetPipeTcpTransportBindingElement(transport) : element);
			}
			return elements;
		}
	}
}
