using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// Which scripts the jobs may run: scripts of the system (command line) and scripts of the
	/// database server.
	/// </summary>
	[DataContract]
	public class AppSecuritySettingsInfo : AppSettingsGroupInfo
	{
		[DataMember]
		public bool AllowRunningSystemScripts { get; set; }

		[DataMember]
		public bool AllowRunningDBMSScripts { get; set; }
	}
}
