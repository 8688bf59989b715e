using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// The password that protects the desktop app, when enabled.
	/// </summary>
	[DataContract]
	public class AppProtectionSettingsInfo : AppSettingsGroupInfo
	{
		[DataMember]
		public bool IsEnabled { get; set; }

		[DataMember]
		public string Password { get; set; }
	}
}
