using System;
using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>The Yandex Disk account's OAuth2 token as the destination's access info stores it (tokens encrypted).</summary>
	public class YDTokenInfo : StoredTokenInfo
	{
		public YDTokenInfo()
		{
		}

		public YDTokenInfo(string accessToken, string tokenType, DateTime createdAt, DateTime? expiresAt, string refreshToken)
			: base(accessToken, tokenType, createdAt, expiresAt, refreshToken)
		{
		}
	}
}
