using System;
using System.Net;
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.Business;

namespace Net.Tortevik.Client.YandexDisk
{
	/// <summary>
	/// The Yandex Disk service answered a request with an error: its HTTP status, and the code and message
	/// of the JSON error body ("DiskNotFoundError", "UnauthorizedError", "invalid_grant"...).
	/// </summary>
	[Serializable]
	public class YDServiceException : InteractionException
	{
		public YDServiceException(string code, string message, HttpStatusCode statusCode, string responseContent)
			: base(string.Format("Yandex Disk request failed ({0} {1}): {2}", (int)statusCode, code, message), statusCode, responseContent)
		{
			Code = code;
		}

		protected YDServiceException(SerializationInfo info, StreamingContext context)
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
