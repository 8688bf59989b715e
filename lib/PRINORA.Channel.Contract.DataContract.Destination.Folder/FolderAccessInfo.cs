using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.Folder
{
	/// <summary>The account that opens a network folder; empty for a local folder or the service's own account.</summary>
	[DataContract]
	public class FolderAccessInfo
	{
		[DataMember]
		public string Login { get; set; }

		[DataMember]
		public string Password { get; set; }
	}
}
