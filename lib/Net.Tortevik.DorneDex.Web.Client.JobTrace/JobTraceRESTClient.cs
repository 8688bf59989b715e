namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// WCF client of the web service contract IJobTraceREST; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class JobTraceRESTClient : System.ServiceModel.ClientBase<IJobTraceREST>, IJobTraceREST
	{
		public JobTraceRESTClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public JobRunParametersREST BeginJobREST(string agentKey, JobBeginInfo beginInfo)
		{
			return Channel.BeginJobREST(agentKey, beginInfo);
		}

		public JobEndResultREST EndJobREST(string agentKey, JobEndInfo endInfo)
		{
			return Channel.EndJobREST(agentKey, endInfo);
		}

		public RestResponseLong TraceBackupObjectREST(string agentKey, BackupObjectInfo objectInfo)
		{
			return Channel.TraceBackupObjectREST(agentKey, objectInfo);
		}

		public RestResponseLong TraceBackupLogREST(string agentKey, BackupLogInfo logInfo)
		{
			return Channel.TraceBackupLogREST(agentKey, logInfo);
		}

		public RestResponseLongs TraceBackupLogsREST(string agentKey, BackupLogInfo[] logInfos)
		{
			return Channel.TraceBackupLogsREST(agentKey, logInfos);
		}

		public RestResponseLong TraceBackupObjectResultREST(string agentKey, BackupObjectResultInfo resultInfo)
		{
			return Channel.TraceBackupObjectResultREST(agentKey, resultInfo);
		}

		public JobPlanViolationsInfoREST GetJobPlanViolationsREST(string agentKey, int jobId)
		{
			return Channel.GetJobPlanViolationsREST(agentKey, jobId);
		}

		public JobRunItemsREST GetBackupItemsREST(string agentKey, BackupListRequest request)
		{
			return Channel.GetBackupItemsREST(agentKey, request);
		}

		public JobRunItemREST GetBackupItemREST(string agentKey, BackupItemRequest request)
		{
			return Channel.GetBackupItemREST(agentKey, request);
		}

		public JobRunResponseREST UploadJobBackupREST(string agentKey, JobBackupRecord backupRecord)
		{
			return Channel.UploadJobBackupREST(agentKey, backupRecord);
		}

		public XElementREST UploadJobBackupXREST(string agentKey, System.Xml.XmlElement backupRecord)
		{
			return Channel.UploadJobBackupXREST(agentKey, backupRecord);
		}

		public JobRunLogsResponseREST AppendLogRecordsREST(string agentKey, JobBackupLogsRecord logsRecord)
		{
			return Channel.AppendLogRecordsREST(agentKey, logsRecord);
		}

		public RestResponseVoid TraceNextBackupInfoREST(string agentKey, BackupSchedulePointInfo2 backupSchedulePoint)
		{
			return Channel.TraceNextBackupInfoREST(agentKey, backupSchedulePoint);
		}

		public RestResponseString GetJobInfoREST(string agentKey, int jobId)
		{
			return Channel.GetJobInfoREST(agentKey, jobId);
		}

		public ValidationEmailResultInfosREST ValidateEmailsREST(string agentKey, string[] emailList)
		{
			return Channel.ValidateEmailsREST(agentKey, emailList);
		}

		public ImportJobResultREST ImportJobREST(string secretKey, string AgentKey, ImportJobRequestDto data)
		{
			return Channel.ImportJobREST(secretKey, AgentKey, data);
		}

		public RestResponseVoid SendJobRunsTooLongAlertREST(string agentKey, JobRunsTooLongAlertDto data)
		{
			return Channel.SendJobRunsTooLongAlertREST(agentKey, data);
		}
	}
}
