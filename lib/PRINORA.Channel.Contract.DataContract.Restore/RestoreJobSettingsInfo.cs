using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Credentials;

namespace PRINORA.Channel.Contract.DataContract.Restore
{
	/// <summary>The stored settings of a restore job, with the connection it restores to.</summary>
	[DataContract]
	public class RestoreJobSettingsInfo : BaseJobSettingsInfo
	{
		[DataMember]
		public RestoreJobInfo RestoreJobInfo { get; set; }

		[DataMember]
		public CredentialsShortInfo Credentials { get; set; }
	}
}
