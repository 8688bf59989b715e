using System;

namespace Net.Tortevik.DorneDex.Tools
{
	/// <summary>Unwrapping of the AggregateException that a waited task throws.</summary>
	public static class AggregateExceptionExt
	{
		/// <summary>
		/// Flattens the nested aggregates; when one exception stands inside, gives it and returns
		/// true, so the caller can throw the real error instead of the wrapper.
		/// </summary>
		public static bool TryFlatten(this AggregateException exception, out Exception innerException)
		{
			var flat = exception?.Flatten();
			if (flat != null && flat.InnerExceptions.Count == 1)
			{
				innerException = flat.InnerExceptions[0];
				return true;
			}

			innerException = exception;
			return false;
		}
	}
}
