using System.Runtime.Serialization;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Model
{
	/// <summary>
	/// The error fields of a sign-in reply; <c>error</c>/<c>error_description</c> are the wire
	/// names, Error/ErrorDescription the same values under the names the callers use.
	/// </summary>
	[DataContract]
	public class DriveError
	{
		[DataMember(Name = "error")]
		public string error { get; set; }

		[DataMember(Name = "error_description")]
		public string error_description { get; set; }

		public string Error
		{
			get => error;
			set => error = value;
		}

		public string ErrorDescription
		{
			get => error_description;
			set => error_description = value;
		}
	}
}
