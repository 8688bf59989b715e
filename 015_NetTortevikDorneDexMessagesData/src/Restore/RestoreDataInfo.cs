/*
 * Database restore request with credentials, a connection string, the backup object and its
 * destination. It can also hold optional settings for moving local SQL Server database files and
 * optional lists of custom scripts to run before and after the restore. MessageType is stamped
 * both in the constructor and again after deserialization. The nested types describe file
 * placement and scripts, and each is its own data contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Credentials;
using Net.Tortevik.DorneDex.Messages.Data.Destination.Transit;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Restore
{
	[DataContract]
	public class RestoreDataInfo: MessageInfoBase, IMessageWithCredentials
	{
		public RestoreDataInfo()
		{
			// Gives new instances RestoreDatabase; CreateInstance repeats the step after the JSON
			// values have been applied.
			InitializeInstance(this);
		}

		/// <summary>
		/// MessageType is stamped again after deserializing, so it is always Restore whatever the
		/// payload said; null or empty data returns null.
		/// </summary>
		public static RestoreDataInfo CreateInstance(string data)
		{
			var i = DataSerialization.Deserialize<RestoreDataInfo>(data);
			if (i != null)
				InitializeInstance(i);
			return i;
		}

		private static void InitializeInstance(RestoreDataInfo value)
		{
			value.MessageType = MessageTypes.RestoreDatabase;
		}

		public override short MessageType { get; set; }

		[DataMember]
		public long? JobCredentialsId { get; set; }

		[DataMember]
		public string Domain { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string ObjectName { get; set; }

		[DataMember]
		public string ConnectionInfo { get; set; }

		[DataMember]
		public long BackupObjectId { get; set; }

		[DataMember]
		public DestinationWebDataInfo DestinationInfo { get; set; }

		[DataMember]
		public string ArchivesPassword { get; set; }

		/// <summary>
		/// Passing true to Obsolete makes any source reference to this property a compile error,
		/// while DataMember keeps it in the serialized contract.
		/// </summary>
		[Obsolete("Always true", true)]
		[DataMember]
		public bool DisconnectApplications { get; set; }

		[DataMember]
		public LocalSqlServerDatabaseMoveSettings LocalSqlServerSettings { get; set; }

		[DataMember]
		public CustomScripts Scripts { get; set; }

		[DataContract]
		public class LocalSqlServerDatabaseMoveFileSettings
		{
			[DataMember]
			public byte Type { get; set; }

			[DataMember]
			public string Name { get; set; }

			[DataMember]
			public string Path { get; set; }
		}

		[DataContract]
		public class LocalSqlServerDatabaseMoveSettings
		{
			[DataMember]
			public bool VerifyOnly { get; set; }

			[DataMember]
			public bool CheckAfterRestore { get; set; }

			/// <summary>
			/// Json.NET leaves this null when the key is missing, so readers must handle a null
			/// list.
			/// </summary>
			[DataMember]
			public List<LocalSqlServerDatabaseMoveFileSettings> Files { get; set; }
		}

		[DataContract]
		public class CustomScript
		{
			[DataMember]
			public CustomScriptTypeEnum ScriptType { get; set; }

			[DataMember]
			public bool StopOnFailed { get; set; }

			/// <summary>
			/// Stored in JSON under the key "Timeout". The Timeout TimeSpan below is ignored by
			/// serialization, so the two do not clash.
			/// </summary>
			[DataMember(Name = "Timeout")]
			public long TimeoutInSeconds { get; set; }

			[IgnoreDataMember]
			public TimeSpan Timeout
			{
				// Negative stored values are clamped to zero. Example: -5 gives TimeSpan.Zero, and
				// 90 gives 1 minute 30 seconds.
				get => TimeSpan.FromSeconds(Math.Max(TimeoutInSeconds, 0));
				// The cast to long truncates toward zero, so 1.9 seconds is stored as 1.
				set => TimeoutInSeconds = (long) value.TotalSeconds;
			}

			[DataMember]
			public List<string> Text { get; set; }
		}

		[DataContract]
		public class CustomScripts
		{
			[DataMember]
			public List<CustomScript> ScriptsBefore { get; set; }

			[DataMember]
			public List<CustomScript> ScriptsAfter { get; set; }
		}

		/// <summary>
		/// Byte-backed values. Json.NET writes them as the numbers 0 and 1 unless a converter is
		/// configured.
		/// </summary>
		public enum CustomScriptTypeEnum : byte
		{
			CommandLine = 0,
			Sql = 1
		}
	}
}
