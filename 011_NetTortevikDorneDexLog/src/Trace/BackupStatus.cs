using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
	/// <summary>The backup status</summary>
	[DataContract]
	public enum BackupStatus : byte
	{
		/// <summary>The unknown status</summary>
		[EnumMember]
        Unknown = 0,

		/// <summary>The success</summary>
        [EnumMember]
        Success = 1,

		/// <summary>The warning</summary>
        [EnumMember]
        Warning = 2,

		/// <summary>The failed</summary>
        [EnumMember]
        Failed = 3,

		/// <summary>The skipped</summary>
        [EnumMember]
        Skipped = 4,

        // The names the job (017 JobBase) uses.
        Successful = Success,
        SuccessfulWithWarnings = Warning
	}
}
