using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.Folder
{
	/// <summary>A folder destination: the account that opens it and the folder.</summary>
	[DataContract]
	public class JobDestinationFolderInfo : BaseJobDestintionInfo
	{
		[DataMember]
		public FolderAccessInfo FolderAccessInfo { get; set; }

		[DataMember]
		public FolderDestinationSettingsInfo FolderDestinationSettingsInfo { get; set; }
	}
}
