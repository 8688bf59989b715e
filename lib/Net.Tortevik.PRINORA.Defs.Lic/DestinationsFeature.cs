using System.Collections.ObjectModel;

namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// Which licence type each destination type needs. The table is not in the first commit, so
	/// Items is empty: a destination without a record has no licence rule, which the job's licence
	/// check (JobLicenseHandler.ValidateJobLic) treats as an error.
	/// </summary>
	public class DestinationsFeature
	{
		private static readonly ReadOnlyCollection<DestinationFeatureRecord> NoItems =
			new ReadOnlyCollection<DestinationFeatureRecord>(new DestinationFeatureRecord[0]);

		public ReadOnlyCollection<DestinationFeatureRecord> Items => NoItems;
	}
}
