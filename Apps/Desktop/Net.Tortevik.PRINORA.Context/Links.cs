namespace Net.Tortevik.PRINORA.Context
{
	/// <summary>The tracking parameters the app adds to the web pages it opens (see String2ToUriConverter).</summary>
	public static class Links
	{
		/// <summary>The purchase page opened from a notification channel the licence does not allow.</summary>
		public const string UtmNotificationChannelsLicense = "utm_source=app&utm_medium=notification_channels&utm_campaign=license";
	}
}
