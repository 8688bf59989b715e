using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Restore
{
	/// <summary>The restore backup status</summary>
	[DataContract]
	public enum RestoreBackupStatus
	{
		/// <summary>The restore backup has been created.</summary>
		[EnumMember]
		Created					= 0,

		/// <summary>The restore backup has downloading.</summary>
		[EnumMember]
		Downloading				= 1,

		/// <summary>The restore backup has been Downloaded.</summary>
		[EnumMember]
		Downloaded				= 2,

		/// <summary>The restore backup has failed.</summary> 
		[EnumMember]
		Failed          		= 3
	}
}
