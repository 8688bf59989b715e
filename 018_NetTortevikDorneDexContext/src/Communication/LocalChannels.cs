/*
 * Builds the WCF duplex channel factory a process uses to reach the service process over the
 * default named-pipe binding, with the given command process receiving the service's callbacks.
 */
using System.ServiceModel;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Defs.Communication;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
namespace Net.Tortevik.DorneDex.Context.Communication
{
	public static class LocalChannels
	{
		public static DuplexChannelFactory<IServiceProcess> CreateServiceProcessFactory(ICommandProcess commandProcess)
		{
			string serviceProcessAddress = ProductProvider.CommunicationInfo.ServiceProcessAddress;
			return new DuplexChannelFactory<IServiceProcess>(commandProcess, BindingDefs.DefaultNamedPipeBinding, serviceProcessAddress);
		}
	}
}
