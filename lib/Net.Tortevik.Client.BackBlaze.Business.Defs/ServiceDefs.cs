namespace Net.Tortevik.Client.BackBlaze.Business.Defs
{
	/// <summary>
	/// Fixed values of the B2 storage service's web API (version 1).
	/// </summary>
	public static class ServiceDefs
	{
		public const string DefaultApiUrl = "https://api.backblazeb2.com";

		public const string ApiPath = "/b2api/v1/";

		/// <summary>The kinds of bucket the service keeps, as its API names them.</summary>
		public static class BucketType
		{
			public const string AllPrivate = "allPrivate";
			public const string AllPublic = "allPublic";
		}

		public static class Const
		{
			/// <summary>The largest file that one plain upload may carry (5 GB).</summary>
			public const long MaxFileSize = 5L * 1000 * 1000 * 1000;
		}

		/// <summary>The error codes the service answers with, where the client acts on them.</summary>
		public static class ErrorCode
		{
			public const string ExpiredAuthToken = "expired_auth_token";
			public const string BadAuthToken = "bad_auth_token";
			public const string NotFound = "not_found";
			public const string FileNotPresent = "file_not_present";
		}

		/// <summary>What an entry of a listing is.</summary>
		public static class FileAction
		{
			public const string Upload = "upload";
			public const string Folder = "folder";
			public const string Hide = "hide";
			public const string Start = "start";
		}
	}
}
