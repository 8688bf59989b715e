/*
 * Display modes for the sign-in page; each StringValue becomes the display query value.
 */
#region Usings

using DorneDex.Data.Common.Meta;

#endregion

namespace Net.Tortevik.Client.OneDrive4Business.Business.Auth
{
	public enum DriveDisplayType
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
