using System;

namespace Net.Tortevik.DorneDex.Log.StateDbms
{
	/// <summary>The activity state of the database.</summary>
	public enum StateActivityDbms : byte
	{
		/// <summary>The dbms is available.</summary>
		Available,

		/// <summary>The dbms is not available.</summary>
		NotAvailable,

		/// <summary>
		/// NoSet and NotSet are both 2, so converting that value to a string may return either
		/// name.
		/// </summary>
		[Obsolete("It needed for back compatible. Use NotSet instead.")]
		NoSet,

		/// <summary>The dbms is not set.</summary>
		NotSet = NoSet,
    }
}
