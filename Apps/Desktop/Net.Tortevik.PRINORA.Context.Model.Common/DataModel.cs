using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>A model that checks its own values (IDataErrorInfo) and lists what it finds wrong.</summary>
	public abstract class DataModel : ModelBase, IDataErrorInfo
	{
		public abstract string Error { get; }

		public abstract string this[string columnName] { get; }

		/// <summary>Each property whose value is wrong, with the finding.</summary>
		public IEnumerable<Tuple<string, DataErrorInfo>> EnumerateErrors()
		{
			return GetType().GetProperties()
				.Where(x => x.GetIndexParameters().Length == 0)
				.Select(x => Tuple.Create(x.Name, this[x.Name]))
				.Where(x => x.Item2 != null)
				.Select(x => Tuple.Create(x.Item1, new DataErrorInfo(x.Item2)));
		}
	}

	/// <summary>What a model's check found wrong in one value.</summary>
	public class DataErrorInfo
	{
		public DataErrorInfo(string message)
		{
			Message = message;
		}

		public string Message { get; }

		public override string ToString()
		{
			return Message;
		}
	}
}
