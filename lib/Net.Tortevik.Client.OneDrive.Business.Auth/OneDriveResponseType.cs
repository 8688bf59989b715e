using DorneDex.Data.Common.Meta;

namespace Net.Tortevik.Client.OneDrive.Business.Auth
{
	/// <summary>The response_type of the sign-in address; numbered as DriveResponseType.</summary>
	public enum OneDriveResponseType
	{
		[StringValue("code")]
		Code,

		[StringValue("token")]
		Token
	}
}
