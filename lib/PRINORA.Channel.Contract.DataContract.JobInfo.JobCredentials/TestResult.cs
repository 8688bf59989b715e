using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials
{
	/// <summary>Whether a connection or an account could be used, and why not.</summary>
	[DataContract]
	public class TestResult
	{
		[DataMember]
		public bool IsSuccess { get; set; }

		[DataMember]
		public string ErrorMessage { get; set; }
	}
}
