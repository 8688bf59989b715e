namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// WCF client of the web service contract IJobTrace; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class JobTraceClient : System.ServiceModel.ClientBase<IJobTrace>, IJobTrace
	{
		/// <summary>
		/// Binding and address are fixed at construction. A client keeps the timeout it was built
		/// with even if ServiceProvider.Timeout changes later.
		/// </summary>
		public JobTraceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public JobRunParameters BeginJob(string agentKey, JobBeginInfo beginInfo)
		{
			// Each method is one blocking remote call. A communication failure throws and faults
			// the channel, and a faulted client cannot be reused.
			return Channel.BeginJob(agentKey, beginInfo);
		}

		public JobEndResult EndJob(string agentKey, JobEndInfo endInfo)
		{
			return Channel.EndJob(agentKey, endInfo);
		}

		public long TraceBackupObject(string agentKey, BackupObjectInfo objectInfo)
		{
			return Channel.TraceBackupObject(agentKey, objectInfo);
		}

		public long TraceBackupLog(string agentKey, BackupLogInfo logInfo)
		{
			return Channel.TraceBackupLog(agentKey, logInfo);
		}

		public long[] TraceBackupLogs(string agentKey, BackupLogInfo[] logInfos)
		{
			return Channel.TraceBackupLogs(agentKey, logInfos);
		}

		public long TraceBackupObjectResult(string agentKey, BackupObjectResultInfo resultInfo)
		{
			return Channel.TraceBackupObjectResult(agentKey, resultInfo);
		}

		public JobPlanViolationsInfo GetJobPlanViolations(string agentKey, int jobId)
		{
			return Channel.GetJobPlanViolations(agentKey, jobId);
		}

		public BackupItemInfo[] GetBackupItems(string agentKey, BackupListRequest request)
		{
			return Channel.GetBackupItems(agentKey, request);
		}

		public BackupItemInfo GetBackupItem(string agentKey, BackupItemRequest request)
		{
			return Channel.GetBackupItem(agentKey, request);
		}

		public JobBackupResponse UploadJobBackup(string agentKey, JobBackupRecord backupRecord)
		{
			return Channel.UploadJobBackup(agentKey, backupRecord);
		}

		/// <summary>
		/// XmlElement in and out. The payload bypasses the data contracts and passes through as raw
		/// XML.
		/// </summary>
		public System.Xml.XmlElement UploadJobBackupX(string agentKey, System.Xml.XmlElement backupRecord)
		{
			return Channel.UploadJobBackupX(agentKey, backupRecord);
		}

		public JobBackupLogsResponse AppendLogRecords(string agentKey, JobBackupLogsRecord logsRecord)
		{
			return Channel.AppendLogRecords(agentKey, logsRecord);
		}

		public void TraceNextBackupInfo(string agentKey, BackupSchedulePointInfo2 backupSchedulePoint)
		{
			Channel.TraceNextBackupInfo(agentKey, backupSchedulePoint);
		}

		public string GetJobInfo(string agentKey, int jobId)
		{
			return Channel.GetJobInfo(agentKey, jobId);
		}

		public ValidationEmailResultInfo[] ValidateEmails(string agentKey, string[] emailList)
		{
			return Channel.ValidateEmails(agentKey, emailList);
		}

		/// <summary>
		/// Unlike the other calls, this one takes the secret key before the agent key. Keep that
		/// argument order.
		/// </summary>
		public ImportJobResultDto ImportJob(string secretKey, string AgentKey, ImportJobRequestDto data)
		{
			return Channel.ImportJob(secretKey, AgentKey, data);
		}

		public void SendJobRunsTooLongAlert(string agentKey, JobRunsTooLongAlertDto data)
		{
			Channel.SendJobRunsTooLongAlert(agentKey, data);
		}
	}
}
