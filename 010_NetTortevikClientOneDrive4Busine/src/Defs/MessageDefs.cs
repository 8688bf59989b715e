/*
 * Names this client and defines numeric codes for upload replies that lack a Location or Range
 * header or carry an invalid Range.
 */
namespace Net.Tortevik.Client.OneDrive4Business.Business.Defs
{
	public static class MessageDefs
	{
		#region Public Constants

		public const string ClientName = "OneDrive4Business";

		public const uint NoLocationHeaderOfUploadResponse = 20001;
		public const uint InvalidRangeHeaderOfUploadResponse = 20002;
		public const uint NoRangeHeaderOfUploadResponse = 20003;

		#endregion
	}
}
