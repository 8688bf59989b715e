using System.Collections.ObjectModel;

namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// Backup types and object limits per licence type. The table is not in the first commit, so
	/// Items is empty: no licence type has a record, and the checks that look one up fail.
	/// </summary>
	public class ObjectBackupFeature
	{
		private static readonly ReadOnlyCollection<ObjectBackupFeatureRecord> NoItems =
			new ReadOnlyCollection<ObjectBackupFeatureRecord>(new ObjectBackupFeatureRecord[0]);

		public ReadOnlyCollection<ObjectBackupFeatureRecord> Items => NoItems;
	}
}
