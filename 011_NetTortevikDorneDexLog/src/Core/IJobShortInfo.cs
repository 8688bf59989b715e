/*
 * Compact, read-write summary of a job: JobId, a string Oid, a byte job type, name, an optional
 * ServerType, a schedule flag and a credentials local id.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using global::Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Log.Core {
	public interface IJobShortInfo {
        JobId Id { get; set; }
		string Oid { get; set; }
		byte JobType { get; set; }
		string Name { get; set; }
		ServerType? ServerType { get; set; }
		bool IsScheduled { get; set; }
        long JobCredentialsLocalId { get; set; }   
	}
}
