using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Credentials
{
	/// <summary>
	/// The id of a saved connection as it travels to the desktop apps: its id in the agent's
	/// database and its id in the web service's, either of which may be missing.
	/// </summary>
	[DataContract]
	public class CredentialsId
	{
		[DataMember]
		public long? LocalId { get; set; }

		[DataMember]
		public long? GlobalId { get; set; }

		public override string ToString()
		{
			return string.Format("{0}/{1}", LocalId, GlobalId);
		}
	}
}
