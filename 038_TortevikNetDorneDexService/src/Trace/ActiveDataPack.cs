/*
 * Carries a data item of type T with agent key, backup id and attempts.
 */
namespace Tortevik.Net.DorneDex.Service.Trace {
	internal class ActiveDataPack< T > {
		#region Properties

		public string AgentKey { get; set; }
		public long BackupId { get; set; }
		public T Data { get; set; }
		public int Attempts { get; set; }

		#endregion
	}
}
