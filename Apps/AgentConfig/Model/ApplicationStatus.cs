namespace DorneDex.Agent.Config.Model
{
	/// <summary>
	/// Where the application is in its life; the unhandled-error dialog shows only while Running.
	/// </summary>
	public enum ApplicationStatus
	{
		Running = 0,
		Closing,
		ClosingToUpdate,
		ClosingDesktopSession
	}
}
