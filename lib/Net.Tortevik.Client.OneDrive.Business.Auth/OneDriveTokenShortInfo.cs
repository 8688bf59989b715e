using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.OneDrive.Business.Model;

namespace Net.Tortevik.Client.OneDrive.Business.Auth
{
	/// <summary>
	/// Derives from OneDriveError, so the same object also holds an error reply's fields.
	/// </summary>
	[DataContract]
	public class OneDriveTokenShortInfo : OneDriveError, ITokenShortInfo
	{
		[DataMember(Name = "access_token")]
		public string AccessToken { get; set; }

		[DataMember(Name = "token_type")]
		public string TokenType { get; set; }
	}
}
