using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	[DataContract]
	public class AppGeneralSettingsInfo : AppSettingsGroupInfo
	{
		/// <summary>
		/// Whether the desktop app tests a connection to a database server before saving it.
		/// </summary>
		[DataMember]
		public bool TestDbmsConnectionBeforeSave { get; set; }
	}
}
