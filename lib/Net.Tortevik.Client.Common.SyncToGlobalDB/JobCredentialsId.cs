using System.Runtime.Serialization;

namespace Net.Tortevik.Client.Common.SyncToGlobalDB
{
	/// <summary>
	/// Local and global id of the credentials (connection) of a job (table [JobCredentials]).
	/// </summary>
	[DataContract]
	public class JobCredentialsId : DoubleId<long>
	{
		#region Constructors
		public JobCredentialsId()
		{
		}

		public JobCredentialsId(long localId) : base(localId)
		{
		}

		public JobCredentialsId(long localId, long globalId) : base(localId, globalId)
		{
		}
		#endregion

		#region Properties
		public override string SqlTableName
		{
			get { return "JobCredentials"; }
		}

		public override string SqlLocalIdField
		{
			get { return "JobCredentialsId"; }
		}

		public override string SqlGlobalIdField
		{
			get { return "JobCredentialsGlobalId"; }
		}

		/// <summary>A saved set of credentials may have several versions; the newest wins.</summary>
		public override string SqlVersionField
		{
			get { return "Version"; }
		}
		#endregion
	}
}
