using System;

namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// Thrown where a licence rule is read whose table is not in this build: the check it belongs
	/// to refuses instead of passing.
	/// </summary>
	public class FeatureTableMissingException : InvalidOperationException
	{
		public FeatureTableMissingException(string feature)
			: base(string.Format("The licence feature table \"{0}\" is not available in this build.", feature))
		{
			Feature = feature;
		}

		public string Feature { get; }
	}
}
