using System;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Provider.Context;
using PRINORA.Channel.Contract.OperationContract;
using PRINORA.Channel.Contract.Tools;

namespace Net.Tortevik.PRINORA.Context.ChannelToService
{
	/// <summary>
	/// The desktop app's channel to the service: the product's desktop channel address and
	/// binding, with the app's callback. Each new channel subscribes first; the service keeps the
	/// app under the id its callback gives (<see cref="SubscriptionId"/>), the key of the runs the
	/// app starts (RunJob's applicationKey, which NotifyJobStartedManually carries back).
	/// </summary>
	public class DesktopChannelHandler : ChannelHandler<IDesktopAppService>
	{
		private bool _isSubscribed;

		public DesktopChannelHandler(DesktopAppServiceCallback callback)
			: this(callback, ProductInfo.ProductProvider.CommunicationInfo.DesktopChannelAddress)
		{
		}

		public DesktopChannelHandler(DesktopAppServiceCallback callback, string address)
			: base(callback, () => BindingDefs.DefaultNamedPipeBinding, address)
		{
			Callback = callback;
			// Subscribe answers the service's log configuration path, which the app does not use.
			Opened += (s, service) =>
			{
				service.Subscribe();
				_isSubscribed = true;
			};
		}

		public DesktopAppServiceCallback Callback { get; }

		public string SubscriptionId => Callback.GetIdentificator();

		/// <summary>Tells the service the app goes away; nothing is done if no channel is open.</summary>
		public void Unsubscribe()
		{
			var id = SubscriptionId;
			if (_isSubscribed && IsOpened)
			{
				RunA(s => s.Unsubscribe(id));
				_isSubscribed = false;
			}
		}
	}
}
