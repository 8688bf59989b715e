using System;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Provider.Context;
using PRINORA.Channel.Contract.OperationContract;
using PRINORA.Channel.Contract.Tools;

namespace Net.Tortevik.PRINORA.Context.ChannelToService
{
	/// <summary>
	/// The desktop app's channel to the service: the product's desktop channel address and
	/// binding, with the app's callback. Each new channel subscribes first, so the service knows
	/// the app by the id it answers (<see cref="SubscriptionId"/>).
	/// </summary>
	public class DesktopChannelHandler : ChannelHandler<IDesktopAppService>
	{
		public DesktopChannelHandler(DesktopAppServiceCallback callback)
			: this(callback, ProductInfo.ProductProvider.CommunicationInfo.DesktopChannelAddress)
		{
		}

		public DesktopChannelHandler(DesktopAppServiceCallback callback, string address)
			: base(callback, () => BindingDefs.DefaultNamedPipeBinding, address)
		{
			Callback = callback;
			Opened += (s, service) => SubscriptionId = service.Subscribe();
		}

		public DesktopAppServiceCallback Callback { get; }

		public string SubscriptionId { get; private set; }

		/// <summary>Tells the service the app goes away; nothing is done if no channel is open.</summary>
		public void Unsubscribe()
		{
			var id = SubscriptionId;
			if (id != null && IsOpened)
			{
				RunA(s => s.Unsubscribe(id));
				SubscriptionId = null;
			}
		}
	}
}
