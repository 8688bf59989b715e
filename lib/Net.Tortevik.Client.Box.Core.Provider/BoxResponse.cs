using System.Net;

namespace Net.Tortevik.Client.Box.Core.Provider
{
	/// <summary>What a Box request gave back: the HTTP status and the data read from its body.</summary>
	public class BoxResponse<TData>
	{
		public BoxResponse(HttpStatusCode statusCode, TData data)
		{
			StatusCode = statusCode;
			Data = data;
		}

		public HttpStatusCode StatusCode { get; }

		public TData Data { get; }
	}
}
