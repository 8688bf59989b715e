using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// The licence types whose agents may not run a version above the licence's maximum version.
	/// The list is not in the first commit: it holds every licence type, so the version check is
	/// never skipped.
	/// </summary>
	public class NeedToCheckVersionFeature
	{
		private static readonly ReadOnlyCollection<LicenseType> AllTypes =
			new ReadOnlyCollection<LicenseType>(Enum.GetValues(typeof(LicenseType)).Cast<LicenseType>().ToArray());

		// The name is spelled as its callers spell it.
		public ReadOnlyCollection<LicenseType> LicesneTypes => AllTypes;
	}
}
