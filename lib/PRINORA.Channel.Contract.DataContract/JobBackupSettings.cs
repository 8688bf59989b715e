using System.Runtime.Serialization;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>The defaults of a new backup job: the kind of server of the latest job.</summary>
	[DataContract]
	public class JobBackupSettings
	{
		[DataMember]
		public ServerType ServerType { get; set; }
	}
}
