using System;
using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// The answer of a service operation to the desktop apps. A failure travels inside the answer
	/// (IsSuccess false, with the exception's message and class) rather than as a WCF fault, so the
	/// caller must look at IsSuccess. An empty answer (no value, no error) is a success.
	/// </summary>
	[DataContract]
	public class ResponseInfo<T>
	{
		public ResponseInfo()
		{
			IsSuccess = true;
		}

		public ResponseInfo(T value)
			: this()
		{
			Value = value;
		}

		public ResponseInfo(Exception exception)
		{
			IsSuccess = false;
			Message = exception?.Message;
			ErrorType = exception?.GetType().FullName;
		}

		[DataMember]
		public T Value { get; set; }

		[DataMember]
		public bool IsSuccess { get; set; }

		/// <summary>The error's message on failure.</summary>
		[DataMember]
		public string Message { get; set; }

		/// <summary>The full name of the exception's class on failure.</summary>
		[DataMember]
		public string ErrorType { get; set; }

		/// <summary>On success, why the value holds less than was asked (EmptyError: nothing kept back).</summary>
		[DataMember]
		public ResponseCode Code { get; set; }

		/// <summary>The failure as one object (null on success): its message and exception class.</summary>
		[IgnoreDataMember]
		public ResponseError Error
		{
			get { return IsSuccess ? null : new ResponseError(Message, ErrorType); }
		}

		/// <summary>Turns the answer into a failure with the exception's message and class.</summary>
		public void SetError(Exception exception)
		{
			IsSuccess = false;
			Message = exception?.Message;
			ErrorType = exception?.GetType().FullName;
		}

		/// <summary>Turns the answer into a failure with a message only.</summary>
		public void SetError(string message)
		{
			IsSuccess = false;
			Message = message;
			ErrorType = null;
		}

		public override string ToString()
		{
			return IsSuccess
				? string.Format("Success: {0}", Value)
				: string.Format("Failure: {0}: {1}", ErrorType, Message);
		}
	}
}
