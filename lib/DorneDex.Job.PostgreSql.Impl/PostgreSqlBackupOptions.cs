using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using DorneDex.Data.Common.Meta;
using DorneDex.Job.PostgreSql.Business;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace DorneDex.Job.PostgreSql.Impl
{
	/// <summary>
	/// What a PostgreSQL job's pg_dump writes. Each option carries its pg_dump argument
	/// (CliParameter): the arguments are built from the options that differ from pg_dump's
	/// defaults, after the custom arguments, and an option the custom arguments already give is
	/// not repeated. Each option is kept as an XML attribute of the job's settings.
	/// </summary>
	public class PostgreSqlBackupOptions : IDatabaseBackupOptions
	{
		private bool _verifyBackupFile;
		private string _customArguments;
		private PgDumpFileFormat _fileFormat = PgDumpFileFormat.Plain;
		private bool _create;
		private string _encoding;
		private bool _blobs;
		private bool _clean;
		private bool _dataOnly;
		private bool _ifExists;
		private int? _lockWaitTimeout;
		private bool _noOwner;
		private bool _noPrivileges;
		private bool _oids;
		private bool _schemaOnly;

		public event PropertyChangedEventHandler PropertyChanged;

		[XmlAttribute("VerifyBackupFile")]
		public bool VerifyBackupFile { get => _verifyBackupFile; set => Set(ref _verifyBackupFile, value); }

		/// <summary>Arguments given to pg_dump as typed, before the options' own.</summary>
		[XmlAttribute("CustomArguments")]
		public string CustomArguments { get => _customArguments; set => Set(ref _customArguments, value); }

		/// <summary>The dump file; set by the job for each database it dumps.</summary>
		[XmlIgnore]
		[CliParameter("--file", "-f", HasValue = true)]
		public string File { get; set; }

		[XmlAttribute("FileFormat")]
		[CliParameter("--format", "-F", HasValue = true, DefaultValue = PgDumpFileFormat.Plain)]
		public PgDumpFileFormat FileFormat { get => _fileFormat; set => Set(ref _fileFormat, value); }

		[XmlAttribute("Create")]
		[CliParameter("--create", "-C")]
		public bool Create { get => _create; set => Set(ref _create, value); }

		[XmlAttribute("Encoding")]
		[CliParameter("--encoding", "-E", HasValue = true)]
		public string Encoding { get => _encoding; set => Set(ref _encoding, string.IsNullOrWhiteSpace(value) ? null : value); }

		[XmlAttribute("Blobs")]
		[CliParameter("--blobs", "-b")]
		public bool Blobs { get => _blobs; set => Set(ref _blobs, value); }

		[XmlAttribute("Clean")]
		[CliParameter("--clean", "-c")]
		public bool Clean { get => _clean; set => Set(ref _clean, value); }

		[XmlAttribute("DataOnly")]
		[CliParameter("--data-only", "-a")]
		public bool DataOnly { get => _dataOnly; set => Set(ref _dataOnly, value); }

		/// <summary>DROP ... IF EXISTS in a clean dump (pg_dump 9.4 and later).</summary>
		[XmlAttribute("IfExists")]
		[CliParameter("--if-exists")]
		public bool IfExists { get => _ifExists; set => Set(ref _ifExists, value); }

		/// <summary>How long pg_dump waits for a table lock, in milliseconds; null waits for ever.</summary>
		[XmlIgnore]
		[CliParameter("--lock-wait-timeout", null, HasValue = true)]
		public int? LockWaitTimeout { get => _lockWaitTimeout; set => Set(ref _lockWaitTimeout, value); }

		[XmlAttribute("LockWaitTimeout")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string LockWaitTimeoutXml
		{
			get => _lockWaitTimeout?.ToString(System.Globalization.CultureInfo.InvariantCulture);
			set => LockWaitTimeout = string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		[XmlAttribute("NoOwner")]
		[CliParameter("--no-owner", "-O")]
		public bool NoOwner { get => _noOwner; set => Set(ref _noOwner, value); }

		[XmlAttribute("NoPrivileges")]
		[CliParameter("--no-privileges", "-x", "--no-acl")]
		public bool NoPrivileges { get => _noPrivileges; set => Set(ref _noPrivileges, value); }

		/// <summary>Table OIDs in the dump (pg_dump 11 and older; later versions have no such option).</summary>
		[XmlAttribute("Oids")]
		[CliParameter("--oids", "-o")]
		public bool Oids { get => _oids; set => Set(ref _oids, value); }

		[XmlAttribute("SchemaOnly")]
		[CliParameter("--schema-only", "-s")]
		public bool SchemaOnly { get => _schemaOnly; set => Set(ref _schemaOnly, value); }

		private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return;
			}

			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public override string ToString()
		{
			return $"FileFormat: \"{FileFormat}\"; CustomArguments: \"{CustomArguments}\"; File: \"{File}\"";
		}
	}
}
