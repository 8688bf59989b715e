using System;
using System.Net;
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.Business;

namespace Net.Tortevik.Client.Box
{
	/// <summary>
	/// The Box service answered a request with an error: its HTTP status, and the code and message
	/// of the JSON error body ("item_name_in_use", "not_found", "invalid_grant"...).
	/// </summary>
	[Serializable]
	public class BoxServiceException : ServiceErrorException
	{
		public BoxServiceException(string code, string message, HttpStatusCode statusCode, string responseContent)
			: base("Box", code, message, statusCode, responseContent)
		{
		}

		protected BoxServiceException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
