using Net.Tortevik.DorneDex.Defs.Model;

namespace DorneDex.App.Context.Model.App
{
	/// <summary>
	/// The service's product version as the app shows it ("1.2.3" or "1.2.3.4").
	/// </summary>
	public class VersionModel
	{
		public VersionModel(ProductVersion version)
		{
			// A null version leaves all four parts at 0, which shows as "0.0.0".
			if (version != null)
			{
				Major = version.MajorVersion;
				Minor = version.MinorVersion;
				Patch = version.PatchVersion;
				Revision = version.RevisionVersion;
			}
		}

		public int Major { get; }

		public int Minor { get; }

		public int Patch { get; }

		public int Revision { get; }

		public override string ToString()
		{
			return Revision != 0
				? string.Format("{0}.{1}.{2}.{3}", Major, Minor, Patch, Revision)
				: string.Format("{0}.{1}.{2}", Major, Minor, Patch);
		}
	}
}
