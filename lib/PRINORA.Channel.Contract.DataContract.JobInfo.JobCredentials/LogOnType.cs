using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials
{
	/// <summary>
	/// Under which Windows account a job runs: the service's own, or an account given for the job
	/// (overriding the service's). The numbers are those of the service's log-on types.
	/// </summary>
	[DataContract]
	public enum LogOnType : byte
	{
		[EnumMember]
		None = 0,

		[EnumMember]
		Overriding = 1,

		Service = None,

		Custom = Overriding
	}
}
