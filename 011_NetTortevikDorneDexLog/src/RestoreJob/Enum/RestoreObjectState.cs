using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.RestoreJob.Enum
{
	/// <summary>State of restore object in restore job</summary>
	[DataContract]
	public enum RestoreObjectState : byte
	{
        /// <summary>Restore object item is pending. He havent a file witch restoring or an file havent successyfull restored</summary>
		[EnumMember] Pending		= 0, 

		/// <summary>Signal about restore object desision for skip of him.</summary>
        [EnumMember] Skip			= 1,	
      
        /// <summary>
        /// The item was restored successfully. Data contract enums are serialized by member name,
        /// so renaming any member changes the wire form.
        /// </summary>
        [EnumMember] Restored		= 2, 

        /// <summary>Restoring of restore object has failled.</summary>
        [EnumMember]	Failed		= 3,

        /// <summary>Being restored (Running and InProcess are the restore job's names for it).</summary>
        [EnumMember]	Run			= 4,

        /// <summary>Restored, but with warnings (e.g. no newer backups to apply).</summary>
        [EnumMember]	DmsgWarnings	= 5,

        Running		= Run,
        InProcess	= Run,
        Completed	= Restored
	}
}
