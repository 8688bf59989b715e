using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// The kind of a destination as the desktop apps see it. The numbers are the service's
	/// destination type ids (the settings database's DestinationTypeId), so one is cast to the other.
	/// </summary>
	[DataContract]
	public enum DestinationType : short
	{
		[EnumMember]
		Unknown = 0,

		[EnumMember]
		Folder = 1,

		[EnumMember]
		Ftp = 2,

		[EnumMember]
		AmazonS3 = 3,

		[EnumMember]
		Dropbox = 4,

		[EnumMember]
		GoogleDrive = 5,

		[EnumMember]
		OneDrive = 6,

		[EnumMember]
		Box = 7,

		[EnumMember]
		Azure = 8,

		[EnumMember]
		OneDrive4Business = 9,

		[EnumMember]
		BackBlaze = 10,

		[EnumMember]
		YandexDisk = 11,

		[EnumMember]
		S3Compatible = 12,

		/// <summary>The same as <see cref="Azure"/> (the name the handler factory uses).</summary>
		AzureStorage = Azure
	}
}
