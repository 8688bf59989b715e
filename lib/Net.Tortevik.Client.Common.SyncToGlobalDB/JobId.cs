using System.Runtime.Serialization;

namespace Net.Tortevik.Client.Common.SyncToGlobalDB
{
	/// <summary>
	/// Local and global id of a job (table [Job]).
	/// </summary>
	[DataContract]
	public class JobId : DoubleId<int>
	{
		#region Constructors
		public JobId()
		{
		}

		public JobId(int localId) : base(localId)
		{
		}

		public JobId(int localId, int globalId) : base(localId, globalId)
		{
		}
		#endregion

		#region Properties
		/// <summary>No job: neither id is set.</summary>
		public static JobId Empty
		{
			get { return new JobId(); }
		}

		public override string SqlTableName
		{
			get { return "Job"; }
		}

		public override string SqlLocalIdField
		{
			get { return "JobId"; }
		}

		public override string SqlGlobalIdField
		{
			get { return "JobGlobalId"; }
		}
		#endregion
	}
}
