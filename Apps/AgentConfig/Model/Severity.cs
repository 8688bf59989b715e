namespace DorneDex.Agent.Config.Model
{
	/// <summary>
	/// Weight of a message the window shows (the colour converter paints it).
	/// </summary>
	public enum Severity
	{
		None = 0,
		Message,
		Warning,
		Error
	}
}
