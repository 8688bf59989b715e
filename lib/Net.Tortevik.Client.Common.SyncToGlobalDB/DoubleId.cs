using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Net.Tortevik.Client.Common.SyncToGlobalDB
{
    /// <summary>
    /// The id of a record known by two numbers: its id in the local settings database and its id
    /// in the global (web) database. A default value (0) of either means "not known yet";
    /// SyncToLocalDb fills in the missing one from the table named by the Sql* members.
    /// </summary>
    [DataContract]
    public abstract class DoubleId<T> : IEquatable<DoubleId<T>>
        where T : IComparable, IConvertible
    {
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
            GlobalId = globalId;
        }

        [DataMember]
        public T LocalId { get; set; }

        [DataMember]
        public T GlobalId { get; set; }

        public bool HasLocalId => !IsEmptyValue(LocalId);

        public bool HasGlobalId => !IsEmptyValue(GlobalId);

        /// <summary>True when neither id is known.</summary>
        public bool IsEmpty => !HasLocalId && !HasGlobalId;

        /// <summary>The global id as it is stored, 0 when it is not known yet.</summary>
        public T GetRawGlobalId() => GlobalId;

        /// <summary>Table of the local settings database that holds both ids.</summary>
        public abstract string SqlTableName { get; }

        public abstract string SqlLocalIdField { get; }

        public abstract string SqlGlobalIdField { get; }

        /// <summary>
        /// A version column: when set, a lookup takes the newest row of several with the same id.
        /// </summary>
        public virtual string SqlVersionField => null;

        /// <summary>Converts a value read from the database (long, int, string...) to T.</summary>
        public static T Convert(object value)
        {
            if (value == null || value is DBNull)
                return default(T);
            return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        protected static bool IsEmptyValue(T value) => value == null || value.CompareTo(default(T)) == 0;

        /// <summary>
        /// Two ids are the same record when their local ids are both known and equal, or, when a
        /// local id is missing, their global ids are both known and equal.
        /// </summary>
        public bool Equals(DoubleId<T> other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (other.GetType() != GetType())
                return false;
            if (HasLocalId && other.HasLocalId)
                return LocalId.CompareTo(other.LocalId) == 0;
            if (HasGlobalId && other.HasGlobalId)
                return GlobalId.CompareTo(other.GlobalId) == 0;
            return IsEmpty && other.IsEmpty;
        }

        public override bool Equals(object obj) => Equals(obj as DoubleId<T>);

        /// <summary>
        /// Only the type takes part: two equal ids may know different halves of the pair, so no
        /// half can make the hash.
        /// </summary>
        public override int GetHashCode() => GetType().GetHashCode();

        public static bool operator ==(DoubleId<T> left, DoubleId<T> right)
            => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(DoubleId<T> left, DoubleId<T> right) => !(left == right);

        public override string ToString()
            => string.Format(CultureInfo.InvariantCulture, "{0}/{1}", LocalId, GlobalId);
    }
}
