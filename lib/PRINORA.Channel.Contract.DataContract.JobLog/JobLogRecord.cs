using System;
using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract.JobLog
{
	/// <summary>
	/// One line of a run's log: its text (knowledge base markers made links when the licence
	/// allows), when, how severe, and the code of the message when it has one.
	/// </summary>
	[DataContract]
	public class JobLogRecord
	{
		[DataMember]
		public long Id { get; set; }

		[DataMember]
		public DateTime TimeStamp { get; set; }

		[DataMember]
		public MessageType MessageType { get; set; }

		[DataMember]
		public string MessageText { get; set; }

		[DataMember]
		public string MessageKey { get; set; }
	}
}
