using System.Xml;

namespace Net.Tortevik.DorneDex.Log.ClientContent.Credentials
{
	/// <summary>
	/// The stored credentials of a connection to a PostgreSQL server on this machine
	/// (LocalPostgreSqlConnectionInfo in SqlConnection): like a PostgreSQL connection's, without an
	/// SSH tunnel. Serialized through the KnownType list of the base class.
	/// </summary>
	public class LocalPostgreSqlJobCredentialsInfo : JobCredentialsShortInfo
	{
		/// <summary>
		/// The login the stored connection data holds (its Login attribute); empty when there is
		/// none.
		/// </summary>
		public static void Extract(string connectionData, out string userName)
		{
			userName = ReadAttribute(connectionData, "Login");
		}

		/// <summary>
		/// "server:port" from the stored connection data, or the server alone when it has no port;
		/// empty without a server; the data itself when it is empty.
		/// </summary>
		public override string GenerateName()
		{
			var connectionString = SqlConnection;
			if (string.IsNullOrEmpty(connectionString))
				return connectionString;

			var serverName = ReadAttribute(connectionString, "Server");
			if (string.IsNullOrEmpty(serverName))
				return string.Empty;

			var port = ReadAttribute(connectionString, "Port");
			return string.IsNullOrEmpty(port) ? serverName : $"{serverName}:{port}";
		}

		private static string ReadAttribute(string connectionData, string name)
		{
			if (string.IsNullOrEmpty(connectionData))
				return string.Empty;

			var xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(connectionData);
			return xmlDoc.DocumentElement?.GetAttribute(name) ?? string.Empty;
		}
	}
}
