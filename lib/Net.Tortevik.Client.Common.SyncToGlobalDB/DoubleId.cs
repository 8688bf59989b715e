using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.Client.Common.SyncToGlobalDB
{
	/// <summary>
	/// An identifier that a record has twice: its id in the agent's own database (LocalId) and its
	/// id in the global database of the web service (GlobalId). A default(T) value means "not set".
	/// Each kind of id names the table and columns where the two are kept side by side, so that
	/// DoubleIdExt.SyncToLocalDb can fill in the missing one.
	/// </summary>
	[DataContract]
	public abstract class DoubleId<T>
		where T : IComparable, IConvertible
	{
		#region Fields
		private T globalId;
		#endregion

		#region Constructors
		protected DoubleId()
		{
		}

		protected DoubleId(T localId)
		{
			LocalId = localId;
		}

		protected DoubleId(T localId, T globalId)
		{
			LocalId = localId;
			this.globalId = globalId;
		}
		#endregion

		#region Properties
		[DataMember]
		public T LocalId { get; set; }

		[DataMember]
		public T GlobalId
		{
			get { return globalId; }
			set { globalId = value; }
		}

		/// <summary>Table that holds both ids.</summary>
		public abstract string SqlTableName { get; }

		/// <summary>Column of the local id.</summary>
		public abstract string SqlLocalIdField { get; }

		/// <summary>Column of the global id.</summary>
		public abstract string SqlGlobalIdField { get; }

		/// <summary>Column of the record's version; null or empty when the table has none.</summary>
		public virtual string SqlVersionField
		{
			get { return null; }
		}

		/// <summary>True when the global id (the web service's) is set.</summary>
		public bool ExistGlobalId
		{
			get { return !IsDefault(globalId); }
		}

		/// <summary>True when neither id is set.</summary>
		public bool IsEmpty
		{
			get { return IsDefault(LocalId) && IsDefault(globalId); }
		}
		#endregion

		#region Methods
		/// <summary>
		/// The global id as it is stored, default(T) when it was never set.
		/// </summary>
		public T GetRawGlobalId()
		{
			return globalId;
		}

		/// <summary>
		/// Turns a value read from the database into T; DBNull and null give default(T).
		/// </summary>
		public static T Convert(object value)
		{
			if (value == null || value is DBNull)
				return default(T);
			if (value is T t)
				return t;
			return (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}

		protected static bool IsDefault(T value)
		{
			return value == null || value.CompareTo(default(T)) == 0;
		}

		/// <summary>
		/// Two ids of the same kind name the same record when their local ids are both set and
		/// equal, or else when their global ids are both set and equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			var other = obj as DoubleId<T>;
			if (other == null || other.GetType() != GetType())
				return false;
			if (!IsDefault(LocalId) && !IsDefault(other.LocalId))
				return LocalId.CompareTo(other.LocalId) == 0;
			if (!IsDefault(globalId) && !IsDefault(other.globalId))
				return globalId.CompareTo(other.globalId) == 0;
			return IsEmpty && other.IsEmpty;
		}

		/// <summary>
		/// Equal ids may match through either id, so the hash can only come from the kind.
		/// </summary>
		public override int GetHashCode()
		{
			return GetType().GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}/{1}", LocalId, globalId);
		}
		#endregion
	}
}
