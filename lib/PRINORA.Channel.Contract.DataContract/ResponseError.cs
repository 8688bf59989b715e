namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// The failure of a service answer (ResponseInfo.Error): the error's message and the full name
	/// of the exception's class, when one caused it.
	/// </summary>
	public class ResponseError
	{
		public ResponseError(string message, string errorType)
		{
			Message = message;
			ErrorType = errorType;
		}

		public string Message { get; }

		public string ErrorType { get; }
	}
}
