using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// The code of an error: the module that raised it (e.g. "APP", "JOB-RES", "DBMS-MYSQL"), the
	/// message id, and a category (sub-case) of the message. Written as "SOURCE-ID-CATEGORY", e.g.
	/// "APP-8002-2"; an empty info writes as an empty string.
	/// </summary>
	[Serializable]
	[DataContract]
	public class ExceptionInfo
	{
		private static readonly ExceptionInfo Empty = new ExceptionInfo();

		private ExceptionInfo()
		{
		}

		public ExceptionInfo(string source, int id)
			: this(source, id, 0)
		{
		}

		public ExceptionInfo(string source, int id, int category)
			: this(source, id, category, DorneDexErrorProcessingMode.None)
		{
		}

		public ExceptionInfo(string source, int id, EventLogEventId category)
			: this(source, id, (int)category)
		{
		}

		/// <summary>
		/// An error that is also handled as <paramref name="processingMode"/> says.
		/// </summary>
		public ExceptionInfo(string source, int id, DorneDexErrorProcessingMode processingMode)
			: this(source, id, 0, processingMode)
		{
		}

		public ExceptionInfo(string source, int id, int category, DorneDexErrorProcessingMode processingMode)
		{
			Source = source;
			Id = id;
			Category = category;
			ProcessingMode = processingMode;
		}

		[DataMember]
		public string Source { get; private set; }

		[DataMember]
		public int Id { get; private set; }

		[DataMember]
		public int Category { get; private set; }

		[DataMember]
		public DorneDexErrorProcessingMode ProcessingMode { get; private set; }

		public bool IsEmpty => string.IsNullOrEmpty(Source) && Id == 0 && Category == 0;

		/// <summary>
		/// The info of an error that has no code of its own.
		/// </summary>
		public static ExceptionInfo GetEmpty() => Empty;

		/// <summary>
		/// The text of a message with this code: the code fills a "{0}" of
		/// <paramref name="template"/>, or is added in brackets after it.
		/// </summary>
		public string FormatMessage(string template)
		{
			var code = ToString();
			if (string.IsNullOrEmpty(template))
				return code;
			if (template.Contains("{0}"))
				return string.Format(CultureInfo.InvariantCulture, template, code);
			return IsEmpty ? template : template + " [" + code + "]";
		}

		public override string ToString()
		{
			if (IsEmpty)
				return string.Empty;
			var text = (Source ?? string.Empty) + "-" + Id.ToString(CultureInfo.InvariantCulture);
			return Category == 0 ? text : text + "-" + Category.ToString(CultureInfo.InvariantCulture);
		}
	}
}
