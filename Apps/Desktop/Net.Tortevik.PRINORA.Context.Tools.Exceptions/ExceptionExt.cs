using System;
using System.Collections.Generic;

namespace Net.Tortevik.PRINORA.Context.Tools.Exceptions
{
	public static class ExceptionExt
	{
		/// <summary>The messages of the error and of its inner errors, outer first, one a line.</summary>
		public static string GetFullText(this Exception exception)
		{
			var lines = new List<string>();
			for (var e = exception; e != null; e = e.InnerException)
			{
				lines.Add(e.Message);
			}
			return string.Join(Environment.NewLine, lines);
		}
	}
}
