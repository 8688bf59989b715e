using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace DorneDex.Job.PostgreSql.Impl.Local
{
	/// <summary>
	/// What a local PostgreSQL job's tools take beyond the connection: custom arguments (kept in
	/// the job's settings), and for a whole-cluster copy (pg_basebackup) the folder it goes to and
	/// the manifest of the copy an incremental one follows, both set by the job for each run.
	/// </summary>
	public class LocalPostgreSqlBackupOptions : IDatabaseBackupOptions
	{
		private string _customArguments;
		private bool _verifyBackupFile;

		public event PropertyChangedEventHandler PropertyChanged;

		[XmlAttribute("VerifyBackupFile")]
		public bool VerifyBackupFile
		{
			get => _verifyBackupFile;
			set
			{
				if (_verifyBackupFile != value)
				{
					_verifyBackupFile = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VerifyBackupFile)));
				}
			}
		}

		[XmlAttribute("CustomArguments")]
		public string CustomArguments
		{
			get => _customArguments;
			set
			{
				if (_customArguments != value)
				{
					_customArguments = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CustomArguments)));
				}
			}
		}

		[XmlIgnore]
		public string BackupPath { get; set; }

		[XmlIgnore]
		public string IncrementalManifest { get; set; }

		public override string ToString() => $"CustomArguments: \"{CustomArguments}\"; BackupPath: \"{BackupPath}\"; IncrementalManifest: \"{IncrementalManifest}\"";
	}
}
