using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// A SQL Server on this computer: Windows account (IsIntegratedSecurity, with Domain) or SQL login.
	/// </summary>
	[DataContract]
	public class LocalSqlCredentialsInfo : CredentialsShortInfo
	{
		public LocalSqlCredentialsInfo()
		{
			ServerType = ServerType.LocalSqlServer;
		}

		/// <summary>
		/// A Windows account's name as typed: "DOMAIN\user", or "user" without a domain.
		/// </summary>
		public static string CombineUserName(string domain, string userName)
		{
			return string.IsNullOrEmpty(domain) ? userName : domain + "\\" + userName;
		}

		/// <summary>
		/// Splits "DOMAIN\user" (or "user@domain") into its user and domain; a name without
		/// either gives a null domain.
		/// </summary>
		public static void ExtractUserName(string fullUserName, out string userName, out string domain)
		{
			userName = fullUserName;
			domain = null;
			if (string.IsNullOrEmpty(fullUserName))
				return;
			var slash = fullUserName.IndexOf('\\');
			if (slash >= 0)
			{
				domain = fullUserName.Substring(0, slash);
				userName = fullUserName.Substring(slash + 1);
				return;
			}
			var at = fullUserName.LastIndexOf('@');
			if (at > 0)
			{
				userName = fullUserName.Substring(0, at);
				domain = fullUserName.Substring(at + 1);
			}
		}

		/// <summary>
		/// The user name with its domain (CombineUserName).
		/// </summary>
		public string GetFullUserName()
		{
			return CombineUserName(Domain, UserName);
		}

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string Domain { get; set; }

		[DataMember]
		public bool IsIntegratedSecurity { get; set; }

		[DataMember]
		public bool Encypt { get; set; }

		[DataMember]
		public bool TrustServerCertificate { get; set; }
	}
}
