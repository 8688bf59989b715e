using Net.Tortevik.DorneDex.Messages.Core;

namespace Net.Tortevik.DorneDex.Messages.Client.Core
{
	/// <summary>
	/// A message as the web service's sender takes it.
	/// </summary>
	public static class DataMessageExt
	{
		/// <summary>
		/// The message itself when it is a <see cref="DataMessage"/>, else a copy of its fields.
		/// </summary>
		public static DataMessage ToDataMessage(this IMessage value)
		{
			return value == null ? null : DataMessage.Cast(value);
		}
	}
}
