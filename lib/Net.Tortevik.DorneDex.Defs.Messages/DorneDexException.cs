using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// An error of the product that carries its code (<see cref="Info"/>), shown with the message
	/// and written to the event log and the server.
	/// </summary>
	[Serializable]
	public class DorneDexException : Exception
	{
		public DorneDexException(ExceptionInfo info)
			: this(info, null, null)
		{
		}

		public DorneDexException(ExceptionInfo info, string message)
			: this(info, message, null)
		{
		}

		public DorneDexException(ExceptionInfo info, string message, Exception innerException)
			: base(string.IsNullOrEmpty(message) ? innerException?.Message ?? info?.ToString() ?? string.Empty : message, innerException)
		{
			Info = info ?? ExceptionInfo.GetEmpty();
		}

		protected DorneDexException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			Info = (ExceptionInfo)info.GetValue(nameof(Info), typeof(ExceptionInfo));
		}

		public ExceptionInfo Info { get; }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(nameof(Info), Info);
		}
	}
}
