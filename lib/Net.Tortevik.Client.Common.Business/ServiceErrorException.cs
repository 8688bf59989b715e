using System;
using System.Net;
using System.Runtime.Serialization;

namespace Net.Tortevik.Client.Common.Business
{
	/// <summary>
	/// A cloud service answered a request with an error: its HTTP status, and the code and message
	/// of the JSON error body. The services' own exceptions (B2, Box, Yandex Disk) derive from it.
	/// </summary>
	[Serializable]
	public abstract class ServiceErrorException : InteractionException
	{
		protected ServiceErrorException(string serviceName, string code, string message, HttpStatusCode statusCode, string responseContent)
			: base(string.Format("{0} request failed ({1} {2}): {3}", serviceName, (int)statusCode, code, message), statusCode, responseContent)
		{
			Code = code;
		}

		protected ServiceErrorException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			Code = info.GetString(nameof(Code));
		}

		public string Code { get; }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(nameof(Code), Code);
		}
	}
}
