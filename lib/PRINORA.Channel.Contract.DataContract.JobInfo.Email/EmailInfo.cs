using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Destination;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Email
{
	/// <summary>
	/// A job's mail: whether it is sent, to whom after a success and after a failure, for which
	/// kinds of backup, through which server, and the alert for a run that lasts too long.
	/// </summary>
	[DataContract]
	public class EmailInfo
	{
		[DataMember]
		public bool Enabled { get; set; }

		/// <summary>The addresses mailed after a success.</summary>
		[DataMember]
		public string Success { get; set; }

		/// <summary>The addresses mailed after a failure.</summary>
		[DataMember]
		public string Failure { get; set; }

		/// <summary>The kinds of backup whose success is mailed.</summary>
		[DataMember]
		public BackupType[] SuccessBackupTypes { get; set; }

		/// <summary>The kinds of backup whose failure is mailed (all when none are given).</summary>
		[DataMember]
		public BackupTypes BackupTypes { get; set; }

		[DataMember]
		public EmailAdvancedSettingsInfo EmailAdvancedSettingsInfo { get; set; }

		[DataMember]
		public JobRunsTooLongAlertInfo JobRunsTooLongAlert { get; set; }
	}
}
