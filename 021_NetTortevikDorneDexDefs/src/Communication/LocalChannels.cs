using System.ServiceModel;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Provider.Context;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	/// <summary>
	/// Provides preconfigured local communication channel
	/// </summary>
	public static class LocalChannels
	{
		/// <summary>
		/// Creates local configuration service channel
		/// </summary>
		public static ChannelFactory<IConfigService> CreateConfigurationServiceFactory()
		{
			// Address comes from the product provider, so both ends must use the same value.
			var endpoint = new EndpointAddress(ProductInfo.ProductProvider.CommunicationInfo.ConfigurationServiceAddress);
			// Named pipe binding keeps the channel on the local machine; the caller owns and must
			// close the factory.
			return new ChannelFactory<IConfigService>(BindingDefs.DefaultNamedPipeBinding, endpoint);
		}

		/// <summary>
		/// Creates local account content service channel factory
		/// </summary>
		public static ChannelFactory<IAccountContent> CreateAccountContentServiceFactory()
		{
			// Created per call; no factory is cached or shared between callers.
			var endpoint = new EndpointAddress(ProductInfo.ProductProvider.CommunicationInfo.AccountContentServiceAddress);
			return new ChannelFactory<IAccountContent>(BindingDefs.DefaultNamedPipeBinding, endpoint);
		}
	}
}
