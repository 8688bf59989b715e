using System;
using System.Net;
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.Business;

namespace Net.Tortevik.Client.BackBlaze.Business
{
	/// <summary>
	/// The B2 service answered a request with an error: its HTTP status, and the code and message
	/// of the JSON error body.
	/// </summary>
	[Serializable]
	public class B2ServiceException : ServiceErrorException
	{
		public B2ServiceException(string code, string message, HttpStatusCode statusCode, string responseContent)
			: base("B2", code, message, statusCode, responseContent)
		{
		}

		protected B2ServiceException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
