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
	public class YDServiceException : ServiceErrorException
	{
		public YDServiceException(string code, string message, HttpStatusCode statusCode, string responseContent)
			: base("Yandex Disk", code, message, statusCode, responseContent)
		{
		}

		protected YDServiceException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
