using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup
{
	/// <summary>A database of a server: its name, whether it is a system one, and the properties asked for.</summary>
	[DataContract]
	public class DbInfo
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public bool IsSystem { get; set; }

		[DataMember]
		public Dictionary<string, string> Properties { get; set; }
	}
}
