/*
 * Response types for the sign-in URI, sent as response_type.
 */
#region Usings

using DorneDex.Data.Common.Meta;

#endregion

namespace Net.Tortevik.Client.OneDrive4Business.Business.Auth
{
	public enum DriveResponseType
	{
		[StringValue("code")]
		Code,

		[StringValue("token")]
		Token
	}
}
