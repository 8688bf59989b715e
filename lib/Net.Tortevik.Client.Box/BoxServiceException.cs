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
	public class BoxServiceException : InteractionException
	{
		public BoxServiceException(string code, string message, HttpStatusCode statusCode, string responseContent)
			: base(string.Format("Box request failed ({0} {1}): {2}", (int)statusCode, code, message), statusCode, responseContent)
		{
			Code = code;
		}

		protected BoxServiceException(SerializationInfo info, StreamingContext context)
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
