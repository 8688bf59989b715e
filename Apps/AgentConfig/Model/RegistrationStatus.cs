namespace DorneDex.Agent.Config.Model
{
	/// <summary>
	/// Registration state of the agent, as the main text and description converters show it.
	/// </summary>
	public enum RegistrationStatus : byte
	{
		Unknown = 0,
		Loading,
		Unregistered,
		InProgress,
		Cancelled,
		Error,
		Registered,
		Updating,
		UpdateCancelled,
		UpdateError,
		Removing,
		NtServiceOffline
	}
}
