using System;
using PRINORA.Channel.Contract.DataContract;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>The service's answers: their value, or the service's error as an exception.</summary>
	public static class ResponseInfoExt
	{
		public static T GetValueOrThrow<T>(this ResponseInfo<T> response)
		{
			if (response == null)
			{
				throw new InvalidOperationException("The service gave no answer.");
			}
			if (!response.IsSuccess)
			{
				throw new ServiceOperationException(response.Message, response.ErrorType);
			}
			return response.Value;
		}
	}
}
