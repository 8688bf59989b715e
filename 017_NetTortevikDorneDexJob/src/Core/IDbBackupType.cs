/*
 * Describes a backup type by a one-character code, object type and names.
 */
namespace Net.Tortevik.DorneDex.Job.Core {
	public interface IDbBackupType {
		char ToChar();

		byte ObjectType { get; }

		string Name { get; }

		string VarName { get; }
	}
}
