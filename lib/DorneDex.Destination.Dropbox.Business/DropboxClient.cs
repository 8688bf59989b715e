using System;
using RestSharp;
using RestSharp.Authenticators;

namespace DorneDex.Destination.Dropbox.Business
{
	/// <summary>
	/// The REST clients that the older request classes (<see cref="DropboxRequest{T}"/>) run on: one
	/// for the API's metadata calls, one for its content calls, both authorized with the account's
	/// OAuth2 bearer token. The addresses come from the settings DORNEDEX_DROPBOX_API_URL and
	/// DORNEDEX_DROPBOX_CONTENT_URL of the environment, by default the public service's.
	/// </summary>
	public class DropboxClient
	{
		public const string ApiUrlVariable = "DORNEDEX_DROPBOX_API_URL";
		public const string ContentUrlVariable = "DORNEDEX_DROPBOX_CONTENT_URL";

		public DropboxClient(string accessToken, string root = "auto")
		{
			Root = root;
			var authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(accessToken, "Bearer");
			Client = new RestClient(Setting(ApiUrlVariable, "https://api.dropbox.com")) { Authenticator = authenticator };
			ContentClient = new RestClient(Setting(ContentUrlVariable, "https://api-content.dropbox.com")) { Authenticator = authenticator };
			// The answers are read by the fields their classes name (XmlName).
			foreach (var client in new[] { Client, ContentClient })
			{
				client.AddHandler("application/json", () => new XmlNameJsonDeserializer());
				client.AddHandler("text/javascript", () => new XmlNameJsonDeserializer());
			}
		}

		/// <summary>The root the paths are under ("auto", "dropbox" or "sandbox").</summary>
		public string Root { get; }

		public RestClient Client { get; }

		public RestClient ContentClient { get; }

		/// <summary>The "root" parameter every path-taking call carries.</summary>
		public Parameter CreateRootFolderParameter(ParameterType type)
		{
			return new Parameter("root", Root, type);
		}

		private static string Setting(string name, string defaultValue)
		{
			var value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
		}
	}
}
