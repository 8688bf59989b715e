using System;
using System.Xml;

namespace Net.Tortevik.BackupCore.XSerialization
{
	/// <summary>
	/// Lets a handler answer a question that comes up while reading, with the reader standing on
	/// the element in question (for example the type of an array item).
	/// </summary>
	public class ReaderEventArgs<T> : EventArgs
	{
		public ReaderEventArgs(XmlReader reader, T result)
		{
			Reader = reader;
			Result = result;
		}

		public XmlReader Reader { get; }

		/// <summary>The answer; it comes in with the serializer's own guess.</summary>
		public T Result { get; set; }
	}
}
