using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.AccountContent
{
	/// <summary>
	/// Keep UpdateToken together with UpdateIsAvailable.
	/// </summary>
	[DataContract]
	public class UpdateDataInfo
	{
		[DataMember]
		public bool UpdateIsAvailable { get; set; }

		[DataMember]
		public string WarningMessage { get; set; }

		[DataMember]
		public string UpdateToken { get; set; }
	}
}
