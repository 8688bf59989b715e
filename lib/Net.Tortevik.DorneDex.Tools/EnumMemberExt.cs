using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Tools
{
	/// <summary>
	/// Converts enum values to and from the text their [EnumMember(Value = ...)] attribute gives
	/// (the member's name when it has none), the form settings store them in (an S3 storage
	/// class or encryption method kept as text).
	/// </summary>
	public static class EnumMemberExt
	{
		/// <summary>The text of the value's EnumMember attribute, or its name without one.</summary>
		public static string GetEnumMemberAttrValue<T>(this T value) where T : struct
		{
			var name = Enum.GetName(typeof(T), value);
			if (name == null)
			{
				return value.ToString();
			}

			var attribute = typeof(T).GetField(name, BindingFlags.Public | BindingFlags.Static)
				?.GetCustomAttributes(typeof(EnumMemberAttribute), false)
				.OfType<EnumMemberAttribute>()
				.FirstOrDefault();
			return attribute?.Value ?? name;
		}

		/// <summary>
		/// The member whose EnumMember text (or name) is the given text, compared without case; an
		/// empty or null text gives the enum's default. Throws ArgumentException for a text no
		/// member has.
		/// </summary>
		public static T GetEnumMemberValue<T>(this string value) where T : struct
		{
			if (string.IsNullOrEmpty(value))
			{
				return default(T);
			}

			foreach (T member in Enum.GetValues(typeof(T)))
			{
				if (string.Equals(member.GetEnumMemberAttrValue(), value, StringComparison.OrdinalIgnoreCase))
				{
					return member;
				}
			}

			foreach (T member in Enum.GetValues(typeof(T)))
			{
				if (string.Equals(Enum.GetName(typeof(T), member), value, StringComparison.OrdinalIgnoreCase))
				{
					return member;
				}
			}

			throw new ArgumentException(string.Format("\"{0}\" is not a value of {1}.", value, typeof(T).Name), nameof(value));
		}
	}
}
