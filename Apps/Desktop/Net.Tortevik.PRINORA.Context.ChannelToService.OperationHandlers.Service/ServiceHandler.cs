using System;
using Net.Tortevik.PRINORA.Context.Model;
using NLog;

namespace Net.Tortevik.PRINORA.Context.ChannelToService.OperationHandlers.Service
{
	public static class ServiceHandler
	{
		/// <summary>
		/// Whether the service answers on the desktop channel: its Ping answers an empty success
		/// (the call completing is the sign), so a success counts; any failure: no.
		/// </summary>
		public static bool PingService()
		{
			return PingService(AppModel.Instance.AppController.ChannelHandler);
		}

		public static bool PingService(DesktopChannelHandler channel)
		{
			try
			{
				var answer = channel.RunF(s => s.Ping());
				return answer != null && answer.IsSuccess;
			}
			catch (Exception e)
			{
				LogManager.GetCurrentClassLogger().Debug(e, nameof(PingService));
				return false;
			}
		}
	}
}
