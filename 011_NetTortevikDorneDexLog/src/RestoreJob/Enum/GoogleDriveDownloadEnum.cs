/*
 * Defines two byte-backed contract enums with the same four states, one for a restore and one for
 * downloading a file. In each, Completed is an alias of Success and not a separate contract
 * member.
 */
using System.Runtime.Serialization;
using System;

namespace Net.Tortevik.DorneDex.Log.RestoreJob.Enum
{
	[DataContract]
	public enum RestoreStatus : byte
	{  
        [EnumMember] Pending      = 0,
        [EnumMember] Success      = 1,
        [EnumMember] Failed       = 2,
        [EnumMember] InProcess    = 3,
        // The restore job's name for Success.
        Completed    = Success
	}

    [DataContract]
    public enum DownloadFileStatus : byte
    {
        [EnumMember] Pending = 0,
        [EnumMember] Success = 1,
        [EnumMember] Failed = 2,
        [EnumMember] InProcess = 3,
        // The restore job's name for Success.
        Completed = Success
    }
}
