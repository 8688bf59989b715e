/*
 * Grant types for token requests; each StringValue is sent as grant_type.
 */
#region Usings

using DorneDex.Data.Common.Meta;

#endregion

namespace Net.Tortevik.Client.OneDrive4Business.Business.Auth
{
	public enum DriveGrantType
	{
		[StringValue("authorization_code")]
		AuthorizationCode,

		[StringValue("refresh_token")]
		RefreshToken
	}
}
