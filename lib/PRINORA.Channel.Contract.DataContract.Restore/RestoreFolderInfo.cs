using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Restore
{
	/// <summary>A folder to restore from a backed-up object: the object, the password of its archive, and the folder to restore to.</summary>
	[DataContract]
	public class RestoreFolderInfo
	{
		[DataMember]
		public long BackupObjectId { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string DestinationFolderPath { get; set; }
	}
}
