using System;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>An operation the service answered with an error; <see cref="ErrorType"/> is the service's type name of it.</summary>
	public class ServiceOperationException : Exception
	{
		public ServiceOperationException(string message, string errorType)
			: base(string.IsNullOrEmpty(message) ? "The service failed: " + errorType : message)
		{
			ErrorType = errorType;
		}

		public string ErrorType { get; }
	}
}
