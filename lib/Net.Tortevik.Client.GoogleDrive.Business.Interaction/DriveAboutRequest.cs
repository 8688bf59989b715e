using Net.Tortevik.Client.GoogleDrive.Business.Model;

namespace Net.Tortevik.Client.GoogleDrive.Business.Interaction
{
	/// <summary>The account's drive: owner, root folder, quota (about.get).</summary>
	public class DriveAboutRequest : DriveRequest<DriveAboutInfo>
	{
		protected internal override DriveAboutInfo Run(DriveClient client)
		{
			// Send takes a factory instead of a request, so it can build a new request for each
			// attempt.
			using (var response = client.Send(() => client.CreateRequest("GET", "drive/v2/about")))
			{
				return DriveClient.Read<DriveAboutInfo>(response);
			}
		}

		public override string ToString()
		{
			return "GET about";
		}
	}
}
