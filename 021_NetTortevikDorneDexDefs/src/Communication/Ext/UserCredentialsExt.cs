/*
 * Extension converting a UserCredentials value into a NetworkCredential, copying user name,
 * password and domain.
 */
using System.Net;

namespace Net.Tortevik.DorneDex.Defs.Communication.Ext
{
	public static class UserCredentialsExt
	{
		public static NetworkCredential ToNetworkCredentials(this UserCredentials credentials)
		{
			return new NetworkCredential(credentials.UserName, credentials.Password, credentials.Domain);
		}
	}
}
