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

		/// <summary>The newest version the agent may update to.</summary>
		[DataMember]
		public AgentVersion Version { get; set; }

		/// <summary>Where that version's installer is downloaded from; null when it is updated by wyUpdate.</summary>
		[DataMember]
		public ReleaseDataInfo ReleaseInfo { get; set; }
	}
}
