/*
 * Holds string codes, each "PSB:" followed by a four-digit number, for named error and message
 * conditions.
 */
namespace Net.Tortevik.DorneDex.Provider.Business
{
	/// <summary>
	/// Numbers run from 0001 to 0012 in the alphabetical order of the constant names. Being const,
	/// the values are copied into calling assemblies at build time.
	/// </summary>
	public class MessageCodes
	{
		public const string AgentNotFoundErrorMessageCode = "PSB:0001";

		public const string AgentRegistrationErrorMessageCode = "PSB:0002";

		public const string BackupAlreadyFinishedErrorMessageCode = "PSB:0003";

		public const string BackupNotFoundErrorMessageCode = "PSB:0004";

		public const string DestinationNotFoundErrorMessageCode = "PSB:0005";

		public const string DuplicateAgentNameMessageCode = "PSB:0006";

		public const string InvalidSecretKeyMessageCode = "PSB:0007";

		public const string JobNotFoundErrorMessageCode = "PSB:0008";

		public const string WrongAgentErrorMessageCode = "PSB:0009";

		public const string WrongBackupJobErrorMessageCode = "PSB:0010";

		public const string WrongDestinationErrorMessageCode = "PSB:0011";

		public const string WrongJobAgentErrorMessageCode = "PSB:0012";

	}
}
