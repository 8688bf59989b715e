/*
 * Immutable value holding a minimum id, a maximum id and a count, with value equality and hashing
 * over all three fields.
 */
namespace Net.Tortevik.DorneDex.Job.Core
{
	public struct PageFileInfo
	{
		public PageFileInfo(long minId, long maxId, int count)
			: this()
		{
			MinId = minId;
			MaxId = maxId;
			Count = count;
		}

		public long MinId { get; }
		public long MaxId { get; }
		public int Count { get; }

		public bool Equals (PageFileInfo other)
		{
			return MinId == other.MinId && MaxId == other.MaxId && Count == other.Count;
		}

		public override bool Equals (object obj)
		{
			return ( obj != null ) && (obj is PageFileInfo) && (Equals((PageFileInfo)obj));
		}

		public override int GetHashCode ()
		{
			unchecked
			{
				// Unchecked lets the multiplications wrap. For example, MinId 1, MaxId 2 and Count
				// 3 give (1*397)^2 = 399, then (399*397)^3 = 158400.
				int hashCode = MinId.GetHashCode();
				hashCode = (hashCode * 397) ^ MaxId.GetHashCode();
				hashCode = (hashCode * 397) ^ Count;
				return hashCode;
			}
		}

		/// <summary>
		/// Uses the same three-field comparison as Equals, so == and Equals always agree.
		/// </summary>
		public static bool operator ==(PageFileInfo x1, PageFileInfo x2)
		{
			return ((x1.MinId == x2.MinId) && (x1.MaxId == x2.MaxId) && (x1.Count == x2.Count));
		}

		public static bool operator !=(PageFileInfo x1, PageFileInfo x2)
		{
			return (! (x1 == x2));
		}

		public override string ToString()
		{
			// For example, this produces "MinId:1;MaxId:2;Count:3".
			return string.Format("{0}:{1};{2}:{3};{4}:{5}", "MinId", MinId, "MaxId", MaxId, "Count", Count);
		}
	}
}
