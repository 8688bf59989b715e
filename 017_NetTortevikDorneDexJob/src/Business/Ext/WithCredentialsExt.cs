/*
 * Starts Windows impersonation with the given credentials only when integrated security is on;
 * otherwise it returns null, which callers must allow for.
 */
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Business.Ext
{
	public static class WithCredentialsExt
	{
		public static WindowsImpersonationContextFacade LogIn(this IWithCredentials withCredentials,
			UserCredentials credentials)
		{
			return withCredentials.IntegratedSecurity ? WindowsImpersonationContextFacade.LogIn(credentials) : null;
		}
	}
}
