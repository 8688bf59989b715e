/*
 * Builds a service web address for creating a new job and starts it with Process.Start on a
 * background task. The machine, the connection row and the job type are passed into the task as a
 * tuple state object. Errors while building or opening the address are logged and swallowed, so
 * the returned task does not fault because of them.
 */
using Net.Tortevik.DorneDex.Provider;
using Net.Tortevik.DorneDex.Provider.Business;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using DorneDex.App.Context.Model.Connection;
using DorneDex.App.Context.Model.Job;
using DorneDex.App.Context.Model.Machine;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace DorneDex.App.Context.Controller
{
	internal static class JobController
	{
		/// <summary>
		/// Создает и открывает браузером по умолчанию страницу нового задания.
		/// </summary>
		internal static async Task OpenCreateJobUri(MachineModel machine, ConnectionItemModel connectionItem, JobType jobType, CancellationToken ct)
		{
			// The token can only keep the task from starting; once the work is running, it does
			// not check the token.
			await Task.Factory.StartNew(
				(x) =>
				{
					var log = Log;
					// The state object is unpacked into the same tuple type that is passed as the
					// state argument to StartNew.
					var me = ((MachineModel, ConnectionItemModel, JobType))x;

					log.Debug("{0}. Begin. Machine: \"{1}\"; ConnectionItem: \"{2}\"; JobType: \"{3}\".",
						nameof(OpenCreateJobUri), me.Item1, me.Item2, me.Item3);
					try
					{
						// Формирование запроса для браузера.
						var productInfo = ProductProvider.ProductInfo;
						
						// The connection row's global id is the last segment of the address, so a
						// missing id stops the work before anything is opened; the exception is
						// caught below and only logged.
						if (me.Item2.Id?.GlobalId == null)
						{
							throw new InvalidOperationException("Job id is null.");
						}

						// The job type is written as its numeric byte value; for example, a job
						// type with byte value 3, machine id M and global id G gives "<home
						// page>/app/job/new/3/M/G".
						string uri = string.Format("{0}/app/job/new/{1}/{2}/{3}", 
							productInfo.ServiceHomePage,
							(byte)me.Item3,
							me.Item1.MachineId,
							me.Item2.Id.GlobalId);
						
						log.Debug("{0}. Open page: \"{1}\".",
							nameof(OpenCreateJobUri), uri);

						// Открытие страницы в браузере.
						using (Process.Start(uri)) 
						{
							/* Запуск браузера. */
						}
					}
					catch (Exception ex)
					{
						// The exception is not rethrown, so a caller awaiting the task cannot tell
						// a failed open from a successful one.
						log.Error(ex, nameof(OpenCreateJobUri));
					}

					log.Debug("{0}. Return.", nameof(OpenCreateJobUri));
				},
				(machine, connectionItem, jobType),
				ct);
		}

		/// <summary>
		/// Контроллер журнала событий.
		/// </summary>
		private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();
	}
}
