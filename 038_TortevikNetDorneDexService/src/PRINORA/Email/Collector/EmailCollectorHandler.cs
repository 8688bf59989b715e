/*
 * Retries report emails that were queued for a later send. It reads all pending rows, groups them
 * by backup, looks up the backup's job, and resends the report to that backup's addresses in one
 * call. Each per-address result decides what happens to the row: it is deleted when the send
 * succeeded or when it is older than LifeTimeDelayEmail hours, and otherwise kept for the next
 * pass. A new RoutinesDatabaseHandler is opened for each read and each delete rather than held
 * open across the send.
 */
using System;
using System.Linq;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Trace;
using Tortevik.Net.DorneDex.Service.Context;
using NLog;
using SyncToGlobalDB = Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email.Collector
{
	/// <summary>
	/// Class for checking send report emails
	/// </summary>
	public static class EmailCollectorHandler
	{
		private static Logger Log => LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Represents the number of hours that an email can be sent with a delay.
		/// </summary>
		public const byte LifeTimeDelayEmail = 72;

		public static void CheckAndSend(ServiceContext serviceContext)
		{
			var Log = EmailCollectorHandler.Log;
			Log.Debug($"{nameof(CheckAndSend)}");

			(long backupId, string emailTo, DateTime dateAddedUtc)[] retryEmails;
			using (var db = new RoutinesDatabaseHandler(serviceContext.Handler))
			{
				retryEmails = db.GetAllRetryEmail();
			}

			Log.Trace($"{nameof(CheckAndSend)}. Count of retry emails: {retryEmails.Length}");
			foreach (var group in retryEmails.GroupBy(tuple => tuple.backupId))
			{
				var first = group.First();
				var backupId = first.backupId;
				// The age check below uses only the first row's date for the whole group, so all
				// addresses of one backup expire together.
				var dateAddedUtc = first.dateAddedUtc;

				Log.Debug($"{nameof(CheckAndSend)}. BackupId: {backupId}.");

				BackupInfo backupInfo;
				using (var db = new RoutinesDatabaseHandler(serviceContext.Handler))
				{
					backupInfo = db.GetBackupItem(backupId);
				}

				// Null or empty addresses are dropped; a group with only such rows sends nothing,
				// and its rows are left in the table.
				var emailList = group.Select(tuple => tuple.emailTo).Where(s => !string.IsNullOrEmpty(s)).ToArray();
				if (emailList.Length > 0)
				{
					Log.Debug($"{nameof(CheckAndSend)}. Send emails. Length of email list: {emailList.Length}");
					var emailsResult = EmailHandler.SendReportEmail(serviceContext, new SyncToGlobalDB.JobId(backupInfo.JobId), backupId, null, emailList);
					foreach (var emailResult in emailsResult)
					{
						if (emailResult.IsSuccess)
						{
							Log.Debug($"{nameof(CheckAndSend)}. Email was success send. Email: {emailResult.EmailTo}");
							using (var db = new RoutinesDatabaseHandler(serviceContext.Handler))
							{
								db.DeleteRetryEmail(backupId, emailResult.EmailTo);
							}

							continue;
						}

						// Example: a row added 80 hours ago gives TotalHours 80 > 72, so it is
						// removed even though the send failed; a row added 10 hours ago stays for
						// the next run.
						if ((DateTime.UtcNow - dateAddedUtc).TotalHours > LifeTimeDelayEmail)
						{
							Log.Debug($"{nameof(CheckAndSend)}. Lifetime less limit. Email: {emailResult.EmailTo}.");

							using (var db = new RoutinesDatabaseHandler(serviceContext.Handler))
							{
								db.DeleteRetryEmail(backupId, emailResult.EmailTo);
							}

							continue;
						}

						Log.Debug($"{nameof(CheckAndSend)}. Email '{emailResult.EmailTo}' will try sent later.");
					}
				}
				else
				{
					Log.Debug($"{nameof(CheckAndSend)}. EmailList is empty");
				}
			}
		}
	}
}
