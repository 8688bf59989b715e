using System;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Controllers
{
	/// <summary>
	/// Has the service update the product. <see cref="BeforeUpdate"/> is raised first: when the
	/// user asks for it (<see cref="Update"/>) and when the service says an update may start (its
	/// CanUpdate callback).
	/// </summary>
	public class UpdateController
	{
		private readonly DesktopChannelHandler _channel;

		public UpdateController(DesktopChannelHandler channel)
		{
			_channel = channel ?? throw new ArgumentNullException(nameof(channel));
			channel.Callback.Notified += (s, e) =>
			{
				if (e.Name == nameof(DesktopAppServiceCallback.CanUpdate))
				{
					BeforeUpdate?.Invoke(this, EventArgs.Empty);
				}
			};
		}

		public event EventHandler BeforeUpdate;

		/// <summary>Tells the listeners, then has the service update now (killApps: close the other apps).</summary>
		public void Update(bool killApps)
		{
			BeforeUpdate?.Invoke(this, EventArgs.Empty);
			_channel.RunF(s => s.UpdateNow(killApps)).GetValueOrThrow();
		}
	}
}
