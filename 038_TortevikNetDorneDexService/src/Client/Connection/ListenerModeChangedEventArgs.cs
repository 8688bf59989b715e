/*
 * Carries the listener mode that was switched to, for handlers of a mode-change event.
 */
using System;
using Net.Tortevik.DorneDex.Context.Context.Process;

namespace Tortevik.Net.DorneDex.Service.Client.Connection
{
	public class ListenerModeChangedEventArgs: EventArgs
	{
		public ListenerModeChangedEventArgs(ListenerMode newMode)
		{
			NewMode = newMode;
		}

		public ListenerMode NewMode { get; }
	}
}
