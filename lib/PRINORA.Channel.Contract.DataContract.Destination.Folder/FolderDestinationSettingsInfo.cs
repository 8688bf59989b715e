using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.Folder
{
	/// <summary>The folder (local or network) that a folder destination writes to.</summary>
	[DataContract]
	public class FolderDestinationSettingsInfo
	{
		[DataMember]
		public string Path { get; set; }
	}
}
