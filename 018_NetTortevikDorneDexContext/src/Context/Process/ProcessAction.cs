/*
 * Lists the action a command process is asked to perform, as a byte-backed data contract that can
 * travel over the WCF channel. Members have no explicit EnumMember value, so they serialize by
 * name, and renaming one changes the wire form.
 */
using System.Runtime.Serialization;
namespace Net.Tortevik.DorneDex.Context.Context.Process
{
	[DataContract]
	public enum ProcessAction : byte
	{
		[EnumMember]
		NoAction,
		[EnumMember]
		RunJob,
		[EnumMember]
		WriteSqlEnvironmentInfo,
		[EnumMember]
		TestWorkingDir,
		[EnumMember]
		DownloadDatabaseBackup,
		[EnumMember]
		RestoreDatabase,
		[EnumMember]
		DownloadFolderBackup,
		[EnumMember]
		RestoreFolder,
		[EnumMember]
		Install,
		[EnumMember]
		Uninstall,
		[EnumMember]
		ReportError,
		[EnumMember]
		Configuration,
		[EnumMember]
		ReportPrinoraError,
		[EnumMember]
		License,
		[EnumMember]
		RestoreJob,
		/// <summary>The command line's own commands, run without the service.</summary>
		[EnumMember]
		DecodeSignal,
		[EnumMember]
		DecodeError,
		[EnumMember]
		Version,
		[EnumMember]
		CopyFiles
	}
}
