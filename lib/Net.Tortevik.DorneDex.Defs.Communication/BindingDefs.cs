using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using DorneDex.Stubs.NetPipe;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	/// <summary>
	/// The binding of every local channel between the service, the command line, the jobs and the
	/// desktop apps. The timeouts are in seconds; the service may change them from its custom
	/// timeouts file before it opens its hosts.
	/// </summary>
	public static class BindingDefs
	{
		public const int DefaultTimeoutSeconds = 60;

		public static int DefaultOpenTimeout { get; set; } = DefaultTimeoutSeconds;

		public static int DefaultSendTimeout { get; set; } = DefaultTimeoutSeconds;

		public static int DefaultCloseTimeout { get; set; } = DefaultTimeoutSeconds;

		/// <summary>
		/// True under Mono, whose WCF has no named-pipe transport: the binding is then the
		/// stand-in that carries the same net.pipe addresses over loopback TCP.
		/// </summary>
		public static bool IsNamedPipeEmulated
		{
			get { return Type.GetType("Mono.Runtime") != null; }
		}

		/// <summary>
		/// A new binding on each read, with the timeouts in force: messages of any size, sessions
		/// that stay open while idle (the command line waits on the service for a whole job).
		/// </summary>
		public static Binding DefaultNamedPipeBinding
		{
			get
			{
				Binding binding;
				if (IsNamedPipeEmulated)
				{
					binding = new NetPipeTcpBinding
					{
						MaxReceivedMessageSize = int.MaxValue,
						ReaderQuotas = XmlDictionaryReaderQuotas.Max
					};
				}
				else
				{
					binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
					{
						MaxReceivedMessageSize = int.MaxValue,
						MaxBufferSize = int.MaxValue,
						MaxBufferPoolSize = int.MaxValue,
						ReaderQuotas = XmlDictionaryReaderQuotas.Max
					};
				}
				binding.OpenTimeout = TimeSpan.FromSeconds(DefaultOpenTimeout);
				binding.SendTimeout = TimeSpan.FromSeconds(DefaultSendTimeout);
				binding.CloseTimeout = TimeSpan.FromSeconds(DefaultCloseTimeout);
				// Mono sets the socket's timeout from it in whole milliseconds, an int.
				binding.ReceiveTimeout = IsNamedPipeEmulated ? TimeSpan.FromMilliseconds(int.MaxValue) : TimeSpan.MaxValue;
				return binding;
			}
		}
	}
}
