/*
 * A request that runs against a OneDrive4BusinessClient and returns a typed response;
 * CancellationPending lets callers signal that it should stop.
 */
#region Usings

using System;
using Net.Tortevik.Client.Common.Model;

#endregion

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	public interface IOneDrive4BusinessRequest<T> where T : IServiceData, new()
	{
		#region Methods

		OneDrive4BusinessResponse<T> Execute(OneDrive4BusinessClient client);

		#endregion


		#region Properties

		Func<Boolean> CancellationPending { get; set; }

		#endregion
	}
}
