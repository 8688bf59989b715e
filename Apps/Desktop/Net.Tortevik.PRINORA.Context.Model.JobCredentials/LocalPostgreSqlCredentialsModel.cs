using PRINORA.Channel.Contract.DataContract;

namespace Net.Tortevik.PRINORA.Context.Model.JobCredentials
{
	/// <summary>
	/// A PostgreSQL server on this machine: beside the account, the folder of its tools (pg_dump)
	/// and whether the advanced settings are the defaults (the connection control shows them when not).
	/// </summary>
	public class LocalPostgreSqlCredentialsModel : CredentialsItemModel
	{
		private bool _isDefaultAdvancedSettings = true;

		public LocalPostgreSqlCredentialsModel(LocalPostgreSqlCredentialsInfo info)
			: base(info)
		{
		}

		public string PathToBinFolder
		{
			get { return Info<LocalPostgreSqlCredentialsInfo>().PathToBinFolder; }
			set { Info<LocalPostgreSqlCredentialsInfo>().PathToBinFolder = value; OnPropertyChanged(); }
		}

		public bool IsDefaultAdvancedSettings
		{
			get { return _isDefaultAdvancedSettings; }
			set { SetField(ref _isDefaultAdvancedSettings, value); }
		}
	}
}
