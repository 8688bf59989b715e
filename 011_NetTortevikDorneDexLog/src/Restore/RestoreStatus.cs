using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Restore
{
	/// <summary>The restore status</summary>
	[DataContract]
	public enum RestoreStatus : byte
	{
		/// <summary>The restore backup has been created.</summary>
		[EnumMember]
		Created						= 0,

		/// <summary>The restore backup downloading.</summary>
		[EnumMember]
		Downloading					= 1,

		/// <summary>The restore backup has been downloaded.</summary>
		[EnumMember]
		Downloaded					= 2,

		/// <summary>The restore backup has been downloaded and is uncompressing now.</summary> 
		[EnumMember]
		Uncompressing   			= 3,

		/// <summary>The restore backup has been uncompressed.</summary>
		[EnumMember]
		Uncompressed    			= 4,

		/// <summary>The database is being restored.</summary>
		[EnumMember]
		Restoring          			= 5,

		/// <summary>The database has been restored.</summary>
		[EnumMember]
		Restored             		= 6,

		/// <summary>The restore has failed.</summary>
		[EnumMember]
		Failed              		= 7,

		/// <summary>The restore has been cancelled.</summary>
		[EnumMember]
		Cancelled       			= 8,

		/// <summary>The scripts before restore are executing.</summary>
		[EnumMember]
		BeforeRestoreScriptsExecuting	= 9,

		/// <summary>The scripts after restore are executing.</summary>
		[EnumMember]
		AfterRestoreScriptsExecuting	= 10,

		/// <summary>A restore that failed inside the agent (the name the restore trigger checks); a failure.</summary>
		InternalError	= Failed
		
	}
}
