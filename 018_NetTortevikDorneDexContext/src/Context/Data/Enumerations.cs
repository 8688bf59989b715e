/*
 * Declares enumerations for database kinds, transaction states and entity-change stages.
 */
namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	public enum AppDbType : byte
	{
		Context,
		Routines,
		Messages
	}

	public enum TransactionState
	{
		Created,
		Held,
		Commited,
		RolledBack,
		Lost
	}

	public enum EntityAction
	{
		Updating,
		Updated,
		Deleting,
		Deleted
	}
}
