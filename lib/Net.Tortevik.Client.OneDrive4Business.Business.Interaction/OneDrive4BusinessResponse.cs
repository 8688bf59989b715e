using System;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	/// <summary>A service's reply: its data, read from the raw response (kept when there was one).</summary>
	public class OneDrive4BusinessResponse<T>
	{
		public OneDrive4BusinessResponse(T data)
		{
			Data = data;
		}

		public OneDrive4BusinessResponse(IRestResponse<T> response, Action<T> prepare = null)
			: this(response.Data)
		{
			Response = response;
			if (prepare != null && Data != null)
			{
				prepare(Data);
			}
		}

		public T Data { get; }

		public IRestResponse Response { get; }

		public override string ToString()
		{
			return $"Status: {Response?.StatusCode}; Data: {Data}";
		}
	}
}
