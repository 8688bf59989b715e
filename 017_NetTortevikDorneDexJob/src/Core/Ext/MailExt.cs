/*
 * Builds the mail log info recorded for a finished job from its email settings plus the product's
 * service name and sender address.
 */
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Provider.Context;
using BackupMailLogInfo = Net.Tortevik.DorneDex.Log.Core.BackupMailLogInfo;
using SmtpInfo = Net.Tortevik.DorneDex.Log.Core.SmtpInfo;

namespace Net.Tortevik.DorneDex.Job.Core.Ext
{
	internal static class MailExt
	{
		public static BackupMailLogInfo CreateBackupMailLogInfo( this IJobInfo jobInfo, bool enabled, JobEndRecord rec )
		{
			// The recipient follows the end record: a successful run uses the success mail
			// address, any other run the failure mail address.
			return new BackupMailLogInfo{
				Enabled = enabled,
				ServiceName = ProductInfo.ProductProvider.ProductInfo.ServiceName,
				SmtpInfo = new SmtpInfo
				{
					MailTo = rec.IsSuccess ? jobInfo.EmailInfo.SuccessMail.AddressTo : jobInfo.EmailInfo.FailureMail.AddressTo,
					MailFrom = ProductInfo.ProductProvider.ProductInfo.ServiceMailFrom
				},
				FailureMailCondition = jobInfo.EmailInfo.FailureMailCondition.ToLogData()
			};
		}

		/// <summary>
		/// Copies the failure mail condition field by field into the log-layer type of the same
		/// name.
		/// </summary>
		public static FailureMailCondition ToLogData( this Business.Interface.IFailureMailCondition condition )
		{
			return new FailureMailCondition{
				Enabled = condition.Enabled,
				FailureCount = condition.FailureCount,
				Interval = condition.Interval
			};
		}
	}
}
