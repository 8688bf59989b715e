using Net.Tortevik.PRINORA.Defs.Destination.S3Compatible.Presets;

namespace Net.Tortevik.PRINORA.Defs.Destination.S3Compatible
{
	/// <summary>
	/// Gives the fixed settings of a preset, or null for a preset that fixes none (the
	/// destination's own settings are used then).
	/// </summary>
	public static class S3PresetFactory
	{
		private static readonly IS3PresetData Contabo = new ContaboS3Preset();
		private static readonly IS3PresetData Internxt = new InternxtS3Preset();

		public static IS3PresetData GetPreset(S3PresetType presetType)
		{
			switch (presetType)
			{
				case S3PresetType.Contabo:
					return Contabo;
				case S3PresetType.Internxt:
					return Internxt;
				default:
					return null;
			}
		}
	}
}
