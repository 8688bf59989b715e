using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
	/// <summary>The backup mode</summary>
	[DataContract]
	public enum BackupMode : byte
	{
		/// <summary>The unknown backup mode</summary>
		[EnumMember]
		Unknown = 0,

		/// <summary>The manually</summary>
        [EnumMember]
		Manually = 1,

		/// <summary>The Schedule</summary>
        [EnumMember]
		Schedule = 2,

		/// <summary>The command line</summary>
        [EnumMember]
		Cli = 3
	}
}
