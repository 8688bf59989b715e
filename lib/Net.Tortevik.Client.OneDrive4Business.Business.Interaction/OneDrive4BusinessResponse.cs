using System;
using Net.Tortevik.Client.OneDrive.Business.Interaction;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	/// <summary>A OneDrive for Business service's reply: the same as the OneDrive client's.</summary>
	public class OneDrive4BusinessResponse<T> : OneDriveResponse<T>
	{
		public OneDrive4BusinessResponse(T data)
			: base(data)
		{
		}

		public OneDrive4BusinessResponse(IRestResponse<T> response, Action<T> prepare = null)
			: base(response, prepare)
		{
		}
	}
}
