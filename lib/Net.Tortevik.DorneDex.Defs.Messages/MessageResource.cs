using Net.Tortevik.DorneDex.Client.Resources.Data;

namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// Builds the codes of job and destination errors, and names the log messages of the job
	/// scripts (each property is the text of the log string of the same name).
	/// </summary>
	public static class MessageResource
	{
		public const string JobSource = "JOB";
		public const string DestinationSource = "DST";

		/// <summary>
		/// A job error: message <paramref name="messageId"/>, case <paramref name="category"/>.
		/// </summary>
		public static ExceptionInfo CreateJobExceptionInfo(int messageId, int category)
			=> new ExceptionInfo(JobSource, messageId, category);

		public static ExceptionInfo CreateJobExceptionInfo(ExceptionCauseClient cause, int category)
			=> CreateJobExceptionInfo((int)cause, category);

		public static ExceptionInfo CreateJobExceptionInfo(MessageCode messageCode, int category)
			=> CreateJobExceptionInfo((int)messageCode, category);

		/// <summary>
		/// A destination error: the source names the destination type ("DST-3" for type 3).
		/// </summary>
		public static ExceptionInfo CreateDestinationExceptionInfo(short destinationTypeId, int messageId, int category)
			=> new ExceptionInfo(DestinationSource + "-" + destinationTypeId, messageId, category);

		public static ExceptionInfo CreateDestinationExceptionInfo(short destinationTypeId, int messageId)
			=> CreateDestinationExceptionInfo(destinationTypeId, messageId, 0);

		public static ExceptionInfo CreateDestinationExceptionInfo(short destinationTypeId, DestinationExceptionTypes type)
			=> CreateDestinationExceptionInfo(destinationTypeId, (int)type, 0);

		/// <summary>
		/// A destination error of a file operation, with no further message of the destination.
		/// </summary>
		public static ExceptionInfo CreateEmptyDestinationExceptionInfo(short destinationTypeId, SourceMessageId messageId, int category)
			=> CreateDestinationExceptionInfo(destinationTypeId, (int)messageId, category);

		public static string Job_BatchScriptOut2 => LogStrings.Job_BatchScriptOut2;

		public static string Job_CommandLineScriptDisabled => LogStrings.Job_CommandLineScriptDisabled;

		public static string Job_RunMaintenanceScript1 => LogStrings.Job_RunMaintenanceScript1;

		public static string Job_RunScriptAfterBackup1 => LogStrings.Job_RunScriptAfterBackup1;

		public static string Job_RunScriptBeforeBackup1 => LogStrings.Job_RunScriptBeforeBackup1;

		public static string Job_ScriptError2 => LogStrings.Job_ScriptError2;

		public static string Job_ScriptOutput2 => LogStrings.Job_ScriptOutput2;

		public static string Job_SqlScriptDisabled => LogStrings.Job_SqlScriptDisabled;

		public static string DorneDex_ScriptError3 => LogStrings.DorneDex_ScriptError3;
	}
}
