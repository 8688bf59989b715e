namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Annotations
{
	using System;

	/// <summary>Specifies which parts of a symbol are used implicitly.</summary>
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>The default.</summary>
		Default = 1,
		/// <summary>The itself.</summary>
		Itself = 1,
		/// <summary>The members.</summary>
		Members = 2,
		/// <summary>The with members.</summary>
		WithMembers = Itself | Members,
	}
}
