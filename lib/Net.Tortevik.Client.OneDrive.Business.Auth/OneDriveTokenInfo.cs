using System;
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.Common.Model;

namespace Net.Tortevik.Client.OneDrive.Business.Auth
{
	/// <summary>
	/// A token of the sign-in service; CreatedAt and ExpiresAt are not in the reply, they are set
	/// when it arrives (ExpiresAt = CreatedAt + expires_in seconds).
	/// </summary>
	[DataContract]
	public class OneDriveTokenInfo : OneDriveTokenShortInfo, IServiceData, ITokenInfo
	{
		public OneDriveTokenInfo()
		{
			CreatedAt = DateTime.UtcNow;
		}

		public DateTime CreatedAt { get; set; }

		[DataMember(Name = "expires_in")]
		public int ExpiresIn { get; set; }

		public DateTime? ExpiresAt { get; set; }

		[DataMember(Name = "refresh_token")]
		public string RefreshToken { get; set; }

		[DataMember(Name = "authentication_token")]
		public string AuthenticationToken { get; set; }

		internal void SetCurrentCreatedTime()
		{
			CreatedAt = DateTime.UtcNow;
			ExpiresAt = CreatedAt.AddSeconds(ExpiresIn);
		}
	}
}
