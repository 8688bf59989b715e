using DorneDex.Data.Common.Meta;

namespace Net.Tortevik.Client.OneDrive.Business.Auth
{
	/// <summary>The display of the sign-in page; numbered as DriveDisplayType.</summary>
	public enum OneDriveDisplayType
	{
		[StringValue("popup")]
		Popup,

		[StringValue("touch")]
		Touch,

		[StringValue("page")]
		Page,

		[StringValue("none")]
		None
	}
}
