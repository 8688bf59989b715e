/*
 * Access token and token type under their JSON names; deriving from DriveError lets one object
 * carry either tokens or error fields.
 */
#region Usings

using System.Runtime.Serialization;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Net.Tortevik.Client.Common.Auth;

#endregion

namespace Net.Tortevik.Client.OneDrive4Business.Business.Auth
{
	[DataContract]
    public class DriveTokenShortInfo : DriveError, ITokenShortInfo
    {
        #region Public Properties

		[DataMember(Name = "access_token")]
		public string AccessToken { get; set; }

		[DataMember(Name = "token_type")]
		public string TokenType { get; set; }

		#endregion
	}
}
