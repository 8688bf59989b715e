using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Context.Context.Data.Ext
{
	public static class ServerTypeExt
	{
		/// <summary>
		/// The stored server type; an undefined one (credentials saved before the type was kept)
		/// is told from the server name (see JobCredentialsFactory.EvaluateServerType).
		/// </summary>
		public static ServerType EvaluateServerType(this ServerType serverType, string serverName)
		{
			return serverType == ServerType.Undefined
				? JobCredentialsFactory.EvaluateServerType(serverName)
				: serverType;
		}
	}
}
