/*
 * Holds the literal paths, parameter names and values used to build requests. Auth paths begin
 * with "common/" because the login base URL omits it. Drive paths are RestSharp templates whose
 * placeholders, such as {version}, {itemId}, {folderId}, {filename} and {query}, are filled by
 * URL-segment parameters named by the matching ParameterName constants.
 */
namespace Net.Tortevik.Client.OneDrive4Business.Business.Defs
{
	static class ServiceDefs
	{
		#region Internal Classes

		internal class Auth
		{
			#region Public Constants

			/// <summary>
			/// This is a property, not a constant, so the login URL is read from OneDriveClient
			/// each time it is used.
			/// </summary>
			public static string OAuthLocation => Net.Tortevik.Client.OneDrive.OneDriveClient.MicrosoftLoginUrl;

			public const string AuthorizationResource = "common/oauth2/authorize";
			public const string TokenResource = "common/oauth2/token";

			public const string ClientIdParameterName = "client_id";

			public const string DisplayParameterName = "display";
				/// <summary>
				/// These texts match the StringValue attributes of DriveDisplayType.
				/// </summary>
				public const string DisplayPopupParameterValue = "popup";
				public const string DisplayTouchParameterValue = "touch";
				public const string DisplayPageParameterValue = "page";
				public const string DisplayNoneParameterValue = "none";

			public const string LocaleParameterName = "locale";

			public const string RedirectUriParameterName = "redirect_uri";
			public const string ResponseTypeParameterName = "response_type";
				/// <summary>
				/// These match the StringValue attributes of DriveResponseType.
				/// </summary>
				public const string ResponseTypeCode = "code";
				public const string ResponseTypeToken = "token";
			public const string ScopeParameterName = "scope";

			public const string StateParameterName = "state";
			public const string ClientSecretParameterName = "client_secret";
			public const string CodeParameterName = "code";
			public const string GrantTypeParameterName = "grant_type";
			/// <summary>
			/// These match the StringValue attributes of DriveGrantType.
			/// </summary>
			public const string GrantTypeAuthorizationCodeParameterValue = "authorization_code";
			public const string GrantTypeRefreshTokenParameterValue = "refresh_token";
			public const string AccessTokenParameterName = "access_token";			
			public const string RefreshTokenParameterName = "refresh_token";
			/// <summary>
			/// This is the same "resource" name that DriveAuthorization writes literally into its
			/// token request bodies.
			/// </summary>
			public const string EndPointParameterName = "resource";
			#endregion
		}

		internal class Drive
		{
			#region Public Constants

			/// <summary>
			/// A format string with a single {0} slot, filled by string formatting rather than by a
			/// URL segment.
			/// </summary>
			public const string EndPointApi = "{0}/_api/";

			public const string ApiVersionParameterName = "version";
			/// <summary>
			/// Fills {version}, so FileGetResource becomes "v2.0/drive/items/{itemId}" before
			/// {itemId} is replaced.
			/// </summary>
			public const string ApiVersion = "v2.0";

			public const string DriveInfo = "{version}/drive";

			public const string ItemIdParameterName = "itemId";
			public const string FileGetResource = "{version}/drive/items/{itemId}";
			/// <summary>
			/// The trailing colon follows the drive's path-addressing form, so a relative path can
			/// follow "root:".
			/// </summary>
			public const string RootFolderGetResource = "{version}/drive/root:";
			public const string FolderGetResource = "{version}/drive/items/{folderId}";
			public const string CreateFolderResurce = "{version}/drive/items/{folderId}/children";
			public const string CreateFolderRootResurce = "{version}/drive/root/children";
			public const string FolderIdParameterName = "folderId";

			public const string ItemResource = "{version}/drive/items/{itemId}";

			public const string FilesListResource = "{version}/drive/items/{folderId}/children";

			public const string QueryStringParameterName = "query";
			/// <summary>
			/// {query} sits inside the query string as the value of q, not as a path segment.
			/// </summary>
			public const string FilesSearchRequest = "{version}/drive/root/view.search?q={query}";

			public const string FileNameParameterName = "filename";
			/// <summary>
			/// The file name is a path segment just before /content, so it becomes part of the URL
			/// path.
			/// </summary>
			public const string FileUploadResource = "{version}/drive/items/{folderId}/children/{filename}/content";

			public const string FileDownloadResource = "{version}/drive/items/{itemId}/content";
			public const string FileDownloadParameterName = "download";

			public const string FilterParameterName = "filter";

			public const string LimitParameterName = "limit";
			public const string OffsetParameterName = "offset";
			#endregion
		}
		#endregion
	}
}
