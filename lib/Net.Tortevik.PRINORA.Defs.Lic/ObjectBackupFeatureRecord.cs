using System.Collections.ObjectModel;

namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// What one licence type may back up: the backup types it allows and the limits per object type.
	/// </summary>
	public class ObjectBackupFeatureRecord
	{
		public ObjectBackupFeatureRecord(LicenseType licenseType, ObjectBackupType[] objectBackupTypes, ObjectTypeLimit[] objectTypeLimits)
		{
			LicenseType = licenseType;
			ObjectBackupTypes = new ReadOnlyCollection<ObjectBackupType>(objectBackupTypes);
			ObjectTypeLimits = new ReadOnlyCollection<ObjectTypeLimit>(objectTypeLimits);
		}

		public LicenseType LicenseType { get; }

		public ReadOnlyCollection<ObjectBackupType> ObjectBackupTypes { get; }

		public ReadOnlyCollection<ObjectTypeLimit> ObjectTypeLimits { get; }
	}
}
