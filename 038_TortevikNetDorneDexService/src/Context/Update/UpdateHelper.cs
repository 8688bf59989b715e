/*
 * Tells whether any attached process of a given type is registered, scanning the shared table in
 * ServiceProcess. Entries that throw while being read are skipped, and after the scan they wake
 * the service's dead-process collector.
 */
using Net.Tortevik.DorneDex.Context.Context.Process;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using System;

namespace Tortevik.Net.DorneDex.Service.Context.Update
{
    public static class UpdateHelper
    {

		/// <summary>
		/// Returns false when the context has no ServiceProcess, when no entry has that type, or
		/// when the context itself is null, since that exception is caught and logged.
		/// </summary>
		public static bool IsAnyProcessRunning(ServiceContext serviceContext, ProcessType processType)
		{
			var log = Log;
			log.Debug( "{0}. Begin. ProcessType: \"{1}\".", nameof( IsAnyProcessRunning ), processType );
			var result = false;
			try
			{
				var serviceProcess = serviceContext.ServiceProcess;
				if(serviceProcess != null)
				{
					var processes = ServiceProcess.Processes;
					var hasDeadProcesses = false;
					foreach(var process in processes)
					{
						try
						{
							// The loop stops at the first match, so result keeps the last value
							// read and is true only on a match.
							result = process.Value.ProcessType == processType;
							if(result)
								break;
						}
						catch(Exception e)
						{
							log.Error( e, "{0}. Failed to request \"{1}\" process type", nameof( IsAnyProcessRunning ), process.Key );
							hasDeadProcesses = true;
						}
					}

					// Wakes the collector once after the scan, not once per failing entry.
					if(hasDeadProcesses)
						serviceProcess.CollectDeadProcesses();
				}
			}
			catch(Exception e)
			{
				log.Error( e, nameof(IsAnyProcessRunning) );
			}

			log.Debug( "{0}. Return: \"{1}\".", nameof(IsAnyProcessRunning), result );
			return result;
		}


        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
