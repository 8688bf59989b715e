namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// Message codes shared by the destinations.
	/// </summary>
	public enum MessageId
	{
		JobDestinationError = 1101
	}
}
