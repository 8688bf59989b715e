using System;

namespace DorneDex.Data.Common.Meta
{
	/// <summary>
	/// StringValueAttribute's look-ups as extension methods: an enum member's StringValue text, and
	/// the member a text names.
	/// </summary>
	public static class StringValueExt
	{
		/// <summary>The member's StringValue (null when it has none).</summary>
		public static string GetStringValue(this Enum value)
		{
			return StringValueAttribute.GetStringValue(value);
		}

		/// <summary>The member whose StringValue is the text (compared as comparison says), else defValue.</summary>
		public static T GetEnumValue<T>(this string value, StringComparison comparison, T defValue)
			where T : struct, IConvertible
		{
			return StringValueAttribute.GetEnumValue(value, comparison, defValue);
		}
	}
}
