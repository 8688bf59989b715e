using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// The advanced log: whether it is on, its level and the folder it writes to.
	/// </summary>
	[DataContract]
	public class AppLogSettingsInfo : AppSettingsGroupInfo
	{
		[DataMember]
		public bool IsAdvancedLogEnabled { get; set; }

		[DataMember]
		public AdvancedLogLevel LogLevel { get; set; }

		[DataMember]
		public string PathToLogFolder { get; set; }
	}
}
