using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Credentials
{
	/// <summary>
	/// Asks for saved credentials: by local id (0 for none), or else by the server's name and kind.
	/// </summary>
	[DataContract]
	public class GetCredentialsRequest
	{
		[DataMember]
		public long Id { get; set; }

		[DataMember]
		public DbmsType DbmsType { get; set; }

		[DataMember]
		public string DbmsName { get; set; }
	}
}
