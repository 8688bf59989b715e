using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Job.Cli.Business
{
	/// <summary>
	/// The job a run command names: by id (-jobId), by name (-jobName) or both.
	/// JobCommands.CheckStartArgs fills in the one that is missing.
	/// </summary>
	internal class JobStartArgs
	{
		public JobId JobId { get; set; }

		public string JobName { get; set; }

		public override string ToString()
		{
			return $"JobId: {JobId?.LocalId}; JobName: {JobName}";
		}
	}
}
