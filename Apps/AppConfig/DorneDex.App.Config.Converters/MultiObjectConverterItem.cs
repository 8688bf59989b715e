using System;

namespace DorneDex.App.Config.Converters
{
	/// <summary>
	/// One case of a MultiObjectConverter: for Value, a new object of Type.
	/// </summary>
	public class MultiObjectConverterItem
	{
		public object Value { get; set; }

		public Type Type { get; set; }
	}
}
