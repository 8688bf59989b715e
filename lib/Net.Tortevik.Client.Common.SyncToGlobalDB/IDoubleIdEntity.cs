namespace Net.Tortevik.Client.Common.SyncToGlobalDB
{
	/// <summary>
	/// An entity that, beside its double (local and global) id, has an id valid across
	/// installations.
	/// </summary>
	public interface IDoubleIdEntity<T>
	{
		DistributiveIdentity<T> Id { get; }
	}
}
