using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// A feature the account's profile turns on for the agent, with the algorithm it uses (for
	/// example the encryption algorithm of the AES encryption feature).
	/// </summary>
	[DataContract]
	public class FeatureInfo
	{
		[DataMember]
		public short FeatureId { get; set; }

		[DataMember]
		public short AlgorithmId { get; set; }
	}
}
