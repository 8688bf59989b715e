using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Email
{
	/// <summary>
	/// The answer to a test the desktop apps ask for (a destination's connection, a test mail):
	/// whether it passed, what to show, and what the test found (for example a server's key).
	/// </summary>
	[DataContract]
	public class TestResultInfo
	{
		[DataMember]
		public bool IsSuccess { get; set; }

		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public Dictionary<string, string> Data { get; set; }

		public override string ToString()
		{
			return $"IsSuccess: {IsSuccess}; Message: {Message}";
		}
	}
}
