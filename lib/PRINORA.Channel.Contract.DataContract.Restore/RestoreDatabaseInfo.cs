using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Restore
{
	/// <summary>A database to restore from a backed-up object: the object, the password of its archive, and the database to restore to.</summary>
	[DataContract]
	public class RestoreDatabaseInfo
	{
		[DataMember]
		public long BackupObjectId { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string DestinationDatabaseName { get; set; }
	}
}
