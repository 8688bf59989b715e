using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
	/// <summary>The data action</summary>
	[DataContract] 
	public enum DataAction
	{
		/// <summary>The updating</summary>
        [EnumMember]
        Updating = 0,

		/// <summary>The updated</summary>
        [EnumMember]
        Updated = 1,

		/// <summary>The deleting</summary>
        [EnumMember]
        Deleting = 2,

		/// <summary>The deleted</summary>
        [EnumMember]
        Deleted = 3,
	}
}
