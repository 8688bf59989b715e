using System.Text;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.GoogleDrive.Business;
using Net.Tortevik.DorneDex.Tools;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.Gmail.oauth
{
    /// <summary>
    /// OAuth settings for the Gmail send and user-email scopes, exchanged at Google's token
    /// endpoint (the Google Drive client's setting DORNEDEX_GOOGLE_TOKEN_URL).
    /// </summary>
    public class GmailOauthAuthData : IAuthData
    {
        public string ClientId => StringTools.GetString(Encoding.Unicode.GetBytes("<GOOGLE_CLIENT_ID>"));


        public string ClientSecret => StringTools.GetString(Encoding.Unicode.GetBytes("<GOOGLE_CLIENT_SECRET>"));


        public string RedirectUri => "https://sender.example/oauth/googledrive";
		

		/// <summary>
		/// Scopes are separated by a space, as OAuth 2.0 requires.
		/// </summary>
		public string Scope => "https://www.googleapis.com/auth/gmail.send https://www.googleapis.com/auth/userinfo.email";


		public string EndPointResource => DriveClient.TokenUrl;
	}
}
