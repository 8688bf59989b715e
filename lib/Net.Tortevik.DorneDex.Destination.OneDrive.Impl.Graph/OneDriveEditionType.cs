namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl.Graph
{
	/// <summary>Which OneDrive a Graph connection reaches: the personal one or OneDrive for Business.</summary>
	public enum OneDriveEditionType
	{
		OneDrive,
		Business
	}
}
