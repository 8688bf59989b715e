using System;

namespace Net.Tortevik.PRINORA.Context.Extensions
{
	public static class ObjectExtensions
	{
		/// <summary>Does the action with the value and gives the value back (to chain it in an expression).</summary>
		public static T With<T>(this T value, Action<T> action)
		{
			action(value);
			return value;
		}
	}
}
