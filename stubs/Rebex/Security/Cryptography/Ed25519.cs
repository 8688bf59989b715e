// Stand-in for Rebex.Security.Cryptography.Ed25519 (Rebex is not served): the factory the programs
// register for the Ed25519 key algorithm. SSH.NET, which the SSH stand-ins hand on to, has Ed25519
// keys of its own, so the factory answers with a marker of the algorithm's name only.
namespace Rebex.Security.Cryptography
{
	public sealed class Ed25519
	{
		public const string AlgorithmName = "ssh-ed25519";

		private Ed25519()
		{
		}

		public string Name => AlgorithmName;

		/// <summary>
		/// An Ed25519 algorithm object for its names ("ssh-ed25519", "ed25519", the OID
		/// 1.3.101.112), else null.
		/// </summary>
		public static object Create(string algorithmName)
		{
			switch ((algorithmName ?? string.Empty).ToLowerInvariant())
			{
				case AlgorithmName:
				case "ed25519":
				case "1.3.101.112":
					return new Ed25519();
				default:
					return null;
			}
		}
	}
}
