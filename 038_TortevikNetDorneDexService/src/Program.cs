namespace Tortevik.Net.DorneDex.Service {
	using System;
	using System.ServiceProcess;

	internal static class Program {
		/// <summary>
		/// Runs under the service control manager unless console mode is detected, in which case
		/// startup is invoked directly on this thread.
		/// </summary>
		private static void Main( string[] args ) {
			if ( !DorneDexService.IsConsoleMode() ) {
				ServiceBase.Run( new ServiceBase[] { new DorneDexService() } );
			}
			else {
				Console.WriteLine( "Starting..." );
				var s = new DorneDexService();
				// The console start takes the service's start parameters from its command line
				// (-ConfigurePath, -isServiceLocal, -keepLogLocal), as the service manager gives them.
				s.DoOnStart( args );
			}
		}
	}
}
