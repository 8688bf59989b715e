using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Network
{
	/// <summary>
	/// How a destination's or a tunnel's server is logged on to. Password and PublicKey carry the
	/// numbers of the service's SFTP authentication flags; Manual is the login and password typed
	/// by hand, as a new FTP destination starts.
	/// </summary>
	[DataContract]
	public enum AuthenticationMethod : byte
	{
		[EnumMember]
		Manual = 0,

		[EnumMember]
		Password = 1,

		[EnumMember]
		PublicKey = 4
	}
}
