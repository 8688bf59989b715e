using System.Collections.Generic;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// Id of a record kept both locally (by the service) and globally (by the web service).
	/// </summary>
	public class RecordId<T>
	{
		public RecordId(T localId, T globalId)
		{
			LocalId = localId;
			GlobalId = globalId;
		}

		public T LocalId { get; }

		public T GlobalId { get; }

		public override bool Equals(object obj)
		{
			return obj is RecordId<T> other && obj.GetType() == GetType()
				&& EqualityComparer<T>.Default.Equals(LocalId, other.LocalId)
				&& EqualityComparer<T>.Default.Equals(GlobalId, other.GlobalId);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (EqualityComparer<T>.Default.GetHashCode(LocalId) * 397) ^ EqualityComparer<T>.Default.GetHashCode(GlobalId);
			}
		}

		public override string ToString()
		{
			return string.Format("{0}/{1}", LocalId, GlobalId);
		}
	}
}
