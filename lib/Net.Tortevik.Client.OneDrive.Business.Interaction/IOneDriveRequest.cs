using System;
using Net.Tortevik.Client.Common.Model;

namespace Net.Tortevik.Client.OneDrive.Business.Interaction
{
	public interface IOneDriveRequest<T> where T : IServiceData, new()
	{
		OneDriveResponse<T> Execute(OneDriveClient client);

		/// <summary>Polled during transfers; true stops the request.</summary>
		Func<bool> CancellationPending { get; set; }
	}
}
