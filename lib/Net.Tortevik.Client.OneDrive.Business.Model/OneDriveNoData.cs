using Net.Tortevik.Client.Common.Model;

namespace Net.Tortevik.Client.OneDrive.Business.Model
{
	/// <summary>The data of a reply that carries none (delete, download).</summary>
	public class OneDriveNoData : IServiceData
	{
	}
}
