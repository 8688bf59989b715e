using System;

namespace Net.Tortevik.DorneDex.Tools
{
	public static class ExceptionExt
	{
		public const string DefaultMessageSeparator = " > ";

		/// <summary>
		/// The messages of the exception and its inner exceptions, joined by
		/// <paramref name="message_separator"/> (empty messages are skipped), at most
		/// <paramref name="deep"/> of them when given. For an AggregateException, each inner
		/// exception's full message follows on its own line.
		/// </summary>
		public static string GetFullMessage(this Exception exception, byte? deep = null, string message_separator = DefaultMessageSeparator)
		{
			if (exception == null)
				return string.Empty;
			if (exception.InnerException == null && !(exception is AggregateException))
				return exception.Message;

			var text = new System.Text.StringBuilder();
			var count = 0;
			for (var ex = exception; ex != null; ex = ex.InnerException)
			{
				if (!string.IsNullOrEmpty(ex.Message))
				{
					if (text.Length > 0)
						text.Append(message_separator);
					text.Append(ex.Message);
				}
				if (deep != null && ++count >= deep)
					break;
			}

			if (exception is AggregateException aggregate)
				foreach (var inner in aggregate.InnerExceptions)
					if (!(inner is AggregateException))
					{
						var innerText = inner.GetFullMessage(deep, message_separator);
						if (!string.IsNullOrEmpty(innerText))
							text.Append(Environment.NewLine).Append(message_separator).Append(innerText);
					}
			return text.ToString();
		}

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
