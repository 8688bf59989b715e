using System.Net.Http;

namespace Net.Tortevik.Client.GoogleDrive.Business.Auth
{
	/// <summary>Signs a request to the Drive API.</summary>
	public interface IRequestAuthenticator
	{
		void Authenticate(HttpRequestMessage request);
	}
}
