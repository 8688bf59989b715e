/*
 * Holds the parts of an update token: signature, a nullable Stable flag and the mode.
 */
namespace Net.Tortevik.DorneDex.Tools.Update
{
	public class UpdateRequestInfo
	{
		public string Sign { get; set; }

		public bool? Stable { get; set; }

		public string Mode { get; set; }

		public override string ToString()
		{
			return $"{nameof(Sign)}: \"{Sign}\"; {nameof(Stable)}: \"{Stable}\"; {nameof(Mode)}: \"{Mode}\"";
		}
	}
}
