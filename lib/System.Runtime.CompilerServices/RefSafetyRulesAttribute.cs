namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// The field of 002's RefSafetyRulesAttribute (the one copy built; 028's .net472 copy is left
	/// out of the library).
	/// </summary>
	internal sealed partial class RefSafetyRulesAttribute
	{
		public readonly int Version;
	}
}
