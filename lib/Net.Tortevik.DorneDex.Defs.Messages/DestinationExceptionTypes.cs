namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// Destination errors with a message of their own; the name ends in the number of arguments of
	/// that message.
	/// </summary>
	public enum DestinationExceptionTypes
	{
		DestinationQuotaError5 = 1110
	}
}
