using System.Xml.Serialization;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// The options of an Amazon RDS for SQL Server backup: a script of the database (ScriptingBackupOption,
	/// optionally from a snapshot), with the database read-only while it is scripted.
	/// </summary>
	public class AmazonRdsBackupOptions : Scripting.ScriptingBackupOption
	{
		private bool _makeReadonly;

		[XmlAttribute("MakeReadonly")]
		public bool MakeReadonly
		{
			get => _makeReadonly;
			set
			{
				if (_makeReadonly == value) return;
				_makeReadonly = value;
				RaisePropertyChanged(nameof(MakeReadonly));
			}
		}
	}
}
