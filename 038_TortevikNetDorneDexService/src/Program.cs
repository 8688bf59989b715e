namespace Tortevik.Net.DorneDex.Service {
	using System;
	using System.ServiceProcess;

	internal static class Program {
		/// <summary>
		/// Runs under the service control manager unless console mode is detected, in which case
		/// startup is invoked directly on this thread.
		/// </summary>
		private static void Main() {
			if ( !DorneDexService.IsConsoleMode() ) {
				ServiceBase.Run( new ServiceBase[] { new DorneDexService() } );
			}
			else {
				Console.WriteLine( "Starting..." );
				var s = new DorneDexService();
				s.DoOnStart( new string[ 0 ] );
			}
		}
	}
}
