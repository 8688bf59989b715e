namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// What went wrong in a destination operation: the destination refused it, its answer could
	/// not be read, or the transfer broke.
	/// </summary>
	public enum DestinationErrorCategory
	{
		Destination = 1,
		InvalidResponse = 2,
		Transfer = 3
	}
}
