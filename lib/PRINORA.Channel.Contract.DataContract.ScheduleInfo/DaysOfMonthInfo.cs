using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.ScheduleInfo
{
	/// <summary>Whether a job's schedule runs only on some days of the month, and which (a list such as 1,15).</summary>
	[DataContract]
	public class DaysOfMonthInfo
	{
		[DataMember]
		public bool IsEnabled { get; set; }

		[DataMember]
		public string Days { get; set; }
	}
}
