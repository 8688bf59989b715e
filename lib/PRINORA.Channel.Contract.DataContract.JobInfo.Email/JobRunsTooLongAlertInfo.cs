using System;
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Email
{
	/// <summary>Whether a mail is sent when a run lasts longer than the timeout.</summary>
	[DataContract]
	public class JobRunsTooLongAlertInfo
	{
		[DataMember]
		public bool IsEnabled { get; set; }

		[DataMember]
		public TimeSpan Timeout { get; set; }
	}
}
