using System.Runtime.Serialization;

namespace Net.Tortevik.Client.OneDrive.Business.Model
{
	/// <summary>The error fields of a sign-in service's reply (OAuth 2.0 error response).</summary>
	[DataContract]
	public class OneDriveError
	{
		[DataMember(Name = "error")]
		public string Error { get; set; }

		[DataMember(Name = "error_description")]
		public string ErrorDescription { get; set; }
	}
}
