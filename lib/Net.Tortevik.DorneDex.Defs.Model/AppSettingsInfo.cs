using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// All groups of the application's settings, as the desktop app loads and saves them.
	/// </summary>
	[DataContract]
	public class AppSettingsInfo
	{
		[DataMember]
		public AppGeneralSettingsInfo AppGeneralSettings { get; set; }

		[DataMember]
		public AppSecuritySettingsInfo AppSecuritySettings { get; set; }

		[DataMember]
		public AppProtectionSettingsInfo AppProtectionSettings { get; set; }

		[DataMember]
		public AppLogSettingsInfo AppLogSettings { get; set; }
	}
}
