using System.Runtime.Serialization;

namespace Net.Tortevik.Client.Common.SyncToGlobalDB
{
	/// <summary>
	/// Local and global id of a destination (table [Destination]).
	/// </summary>
	[DataContract]
	public class DestinationId : DoubleId<int>
	{
		#region Constructors
		public DestinationId()
		{
		}

		public DestinationId(int localId) : base(localId)
		{
		}

		public DestinationId(int localId, int globalId) : base(localId, globalId)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// These names tie this id to its SQL table and columns, so they have to match the
		/// [Destination] schema exactly.
		/// </summary>
		public override string SqlTableName
		{
			get { return "Destination"; }
		}

		public override string SqlLocalIdField
		{
			get { return "DestinationId"; }
		}

		public override string SqlGlobalIdField
		{
			get { return "DestinationGlobalId"; }
		}
		#endregion
	}
}
