using System.Text;

namespace Net.Tortevik.DorneDex.Tools
{
	public static class StringBuilderExt
	{
		/// <summary>
		/// Appends <paramref name="text"/> when <paramref name="condition"/> holds, after
		/// <paramref name="separator"/> when the builder already holds text; returns the builder.
		/// </summary>
		public static StringBuilder AddIf(this StringBuilder builder, bool condition, string text, string separator = null)
		{
			if (condition)
			{
				if (builder.Length > 0 && !string.IsNullOrEmpty(separator))
					builder.Append(separator);
				builder.Append(text);
			}
			return builder;
		}
	}
}
