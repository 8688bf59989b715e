using System;

namespace Net.Tortevik.DorneDex.Tools
{
	public static class ExceptionExt
	{
		/// <summary>
		/// Looks through the inner exceptions of <paramref name="exception"/> (of an
		/// AggregateException, all of them) for one of <paramref name="exceptionType"/> or a type
		/// derived from it. The exception itself is not looked at.
		/// </summary>
		public static bool GetInnerException(this Exception exception, System.Type exceptionType, out Exception innerException)
		{
			innerException = null;
			if (exception == null || exceptionType == null)
				return false;

			if (exception is AggregateException aggregate)
			{
				foreach (var inner in aggregate.InnerExceptions)
					if (exceptionType.IsInstanceOfType(inner) || inner.GetInnerException(exceptionType, out innerException))
					{
						innerException = innerException ?? inner;
						return true;
					}
				return false;
			}

			for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
				if (exceptionType.IsInstanceOfType(inner))
				{
					innerException = inner;
					return true;
				}
			return false;
		}
	}
}
