using System;
using Net.Tortevik.DorneDex.Log.Backup;

namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// How many distinct objects of one type a licence type may back up within Interval; a null
	/// Limit means no limit.
	/// </summary>
	public class ObjectTypeLimit
	{
		public ObjectTypeLimit(ObjectType objectType, int? limit, TimeSpan? interval)
		{
			ObjectType = objectType;
			Limit = limit;
			Interval = interval;
		}

		public ObjectType ObjectType { get; }

		public int? Limit { get; }

		public TimeSpan? Interval { get; }
	}
}
