using System;
using System.Net;
using System.Runtime.Serialization;

namespace Net.Tortevik.Client.Common.Business
{
	/// <summary>
	/// A request to a cloud service's web API failed: the HTTP status of the answer when one came
	/// back (null when the service could not be reached), and the text the service sent.
	/// </summary>
	[Serializable]
	public class InteractionException : Exception
	{
		public InteractionException(string message, HttpStatusCode? statusCode = null, string responseContent = null, Exception innerException = null)
			: base(message, innerException)
		{
			StatusCode = statusCode;
			ResponseContent = responseContent;
		}

		protected InteractionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			StatusCode = (HttpStatusCode?)info.GetValue(nameof(StatusCode), typeof(HttpStatusCode?));
			ResponseContent = info.GetString(nameof(ResponseContent));
		}

		public HttpStatusCode? StatusCode { get; }

		public string ResponseContent { get; }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(nameof(StatusCode), StatusCode, typeof(HttpStatusCode?));
			info.AddValue(nameof(ResponseContent), ResponseContent);
		}
	}
}
