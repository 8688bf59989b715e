using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// The web service account an agent is registered to.
	/// </summary>
	[DataContract]
	public class AccountInfo
	{
		public AccountInfo()
		{
		}

		public AccountInfo(string accountName)
		{
			AccountName = accountName;
		}

		[DataMember]
		public string AccountName { get; set; }

		public override string ToString()
		{
			return $"{nameof(AccountName)}: \"{AccountName}\"";
		}
	}
}
