/*
 * Kind of backup source: a database or a folder.
 */
namespace Net.Tortevik.DorneDex.Job.Core {
	public enum SourceType {
		Database = 0,
		Folder = 1,
	}
}
