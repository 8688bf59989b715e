/*
 * Token data read from the token endpoint's JSON, plus creation and expiry times. CreatedAt and
 * ExpiresAt have no DataMember name and are set in code: the constructor stamps UTC now, and
 * SetCurrentCreatedTime stamps it again after a reply.
 */
#region Usings

using System;
using System.Runtime.Serialization;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.Common.Model;

#endregion

namespace Net.Tortevik.Client.OneDrive4Business.Business.Auth
{
	[DataContract]
    public class DriveTokenInfo : DriveTokenShortInfo, IServiceData, ITokenInfo, ITokenShortInfo
	{
		#region Public Properties

        public DateTime CreatedAt { get; set; }

		[DataMember(Name = "expires_in")]
		public int ExpiresIn { get; set; }

		public DateTime? ExpiresAt { get; set; }

		[DataMember(Name = "refresh_token")]
		public String RefreshToken { get; set; }

		[DataMember(Name = "authentication_token")]
		public String AuthenticationToken { get; set; }

		#endregion


		#region Ctor

		public DriveTokenInfo()
		{
            CreatedAt = DateTime.UtcNow;
		}

		#endregion


		#region Internal Members

		internal void SetCurrentCreatedTime()
		{
            CreatedAt = DateTime.UtcNow;
			// ExpiresIn must already hold the lifetime in seconds; 3600 puts ExpiresAt one hour
			// after CreatedAt, and 0 makes the two equal.
			ExpiresAt = CreatedAt.AddSeconds(ExpiresIn);
		}

		#endregion
	}
}
