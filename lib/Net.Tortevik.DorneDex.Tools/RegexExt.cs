using System.Text;
using System.Text.RegularExpressions;

namespace Net.Tortevik.DorneDex.Tools
{
	public static class RegexExt
	{
		/// <summary>
		/// Replaces, in every match of the regex in the input, only the text captured by the named
		/// group; the rest of each match stays. A match where the group captured nothing is kept as
		/// it is.
		/// </summary>
		public static string ReplaceGroup(this Regex regex, string input, string groupName, string replacement)
		{
			return regex.Replace(input, match =>
			{
				var group = match.Groups[groupName];
				if (!group.Success)
					return match.Value;

				var start = group.Index - match.Index;
				return new StringBuilder(match.Value)
					.Remove(start, group.Length)
					.Insert(start, replacement)
					.ToString();
			});
		}
	}
}
