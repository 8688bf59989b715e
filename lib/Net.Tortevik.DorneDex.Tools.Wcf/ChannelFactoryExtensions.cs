using System;
using System.ServiceModel;

namespace Net.Tortevik.DorneDex.Tools.Wcf
{
	/// <summary>
	/// What the desktop apps call on their channel factories beside WcfExtensions: closing with a
	/// timeout, and calls with attempts whose pause depends on the attempt's number only.
	/// </summary>
	public static class ChannelFactoryExtensions
	{
		/// <summary>
		/// Closes a channel or factory within the timeout; a faulted one, or one that fails to
		/// close, is aborted.
		/// </summary>
		public static void CloseClient(this ICommunicationObject client, TimeSpan timeout)
		{
			if (client == null)
				return;

			try
			{
				if (client.State == CommunicationState.Faulted)
					client.Abort();
				else if (client.State != CommunicationState.Closed)
					client.Close(timeout);
			}
			catch (Exception)
			{
				client.Abort();
			}
		}

		/// <summary>
		/// WcfExtensions.Invoke with a pause (ms) given by the attempt's number.
		/// </summary>
		public static void Invoke<T>(this ChannelFactory<T> channelFactory, Action<T> action, bool withAttempts, int attemptsCount, Func<int, int> attemptPause) where T : class
		{
			WcfExtensions.Invoke(channelFactory, action, withAttempts, attemptsCount,
				attemptPause == null ? (Func<int, Exception, int>)null : (attempt, ex) => attemptPause(attempt));
		}
	}
}
