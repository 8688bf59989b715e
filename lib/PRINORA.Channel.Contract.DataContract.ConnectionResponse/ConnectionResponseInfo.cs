using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.ConnectionResponse
{
	/// <summary>
	/// Tells the desktop apps that a job changed by a later connection (a lazy update) is to be
	/// read again.
	/// </summary>
	[DataContract]
	public class ConnectionResponseInfo
	{
	}
}
