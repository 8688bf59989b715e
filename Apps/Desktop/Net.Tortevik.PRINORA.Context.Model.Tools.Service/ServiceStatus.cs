namespace Net.Tortevik.PRINORA.Context.Model.Tools.Service
{
	/// <summary>The state of the product's Windows service as the app sees it.</summary>
	public enum ServiceStatus
	{
		Unknown,
		NotInstalled,
		Stopped,
		Starting,
		Started,
		Stopping
	}
}
