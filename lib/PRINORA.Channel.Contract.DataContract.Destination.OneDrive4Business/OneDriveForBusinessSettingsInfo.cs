using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business
{
	/// <summary>
	/// The organization's OneDrive for Business end point, in its short form.
	/// </summary>
	[DataContract]
	public class OneDriveForBusinessSettingsInfo
	{
		[DataMember]
		public string EndPoint { get; set; }
	}
}
