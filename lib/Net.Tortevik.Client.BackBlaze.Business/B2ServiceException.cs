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
	public class B2ServiceException : InteractionException
	{
		public B2ServiceException(string code, string message, HttpStatusCode statusCode, string responseContent)
			: base(string.Format("B2 request failed ({0} {1}): {2}", (int)statusCode, code, message), statusCode, responseContent)
		{
			Code = code;
		}

		protected B2ServiceException(SerializationInfo info, StreamingContext context)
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
