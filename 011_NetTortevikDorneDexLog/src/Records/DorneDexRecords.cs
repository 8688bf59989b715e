/*
 * Holds fixed strings: five "DorneDex_" record type names for job, destination and script errors,
 * then the parameter keys used with them. Because they are const, C# copies each value into
 * calling code at compile time.
 */
namespace Net.Tortevik.DorneDex.Log.Records
{
	/// <summary>
	/// Record types with the "DorneDex_" prefix, plus the parameter keys used with them.
	/// </summary>
	public static class DorneDexRecords
	{
		public const string ActionTypeDorneDexJobError2 = "DorneDex_JobError2";

        public const string ActionTypeDorneDexJobError4 = "DorneDex_JobError4";

		public const string ActionTypeDestinationCleanupError4 = "DorneDex_DestinationCleanupError4";

		public const string ActionTypeDestinationError4 = "DorneDex_DestinationError4";

		public const string ActionTypeScriptError3 = "DorneDex_ScriptError3";

		//----------------- Parameters -------------------
		public const string ParameterKeyCode = "Code";

		public const string ParameterKeyErrorMessage = "Error";

		public const string ParameterKeyDestinationName = "Destination";

		public const string ParameterKeyConfigurationName = "Configuration";

		/// <summary>
		/// This key has the same value, "Script", as JobRecords.ParameterKeyScriptName, so either
		/// constant names the same parameter.
		/// </summary>
		public const string ParameterKeyScriptName = "Script";

        public const string ParameterKeyAgentId = "AgentId";
        public const string ParameterKeyAgentName = "AgentName";
	}
}
