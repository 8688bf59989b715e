using System;

// ReSharper disable InconsistentNaming

#pragma warning disable 1591

namespace Tortevik.NET.DorneDex.Job.Sql.Annotations
{
	/// <summary>
	/// Bit flags; Default combines Access, Assign and fixed-signature instantiation, giving the
	/// value 7.
	/// </summary>
	[Flags]
	public enum ImplicitUseKindFlags
	{
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
		Access = 1,
		Assign = 2,
		InstantiatedWithFixedConstructorSignature = 4,
		InstantiatedNoFixedConstructorSignature = 8,
	}

	/// <summary>
	/// Specify what is considered to be used implicitly
	/// </summary>
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		Default = Itself,
		Itself = 1,
		Members = 2,
		WithMembers = Itself | Members
	}
}
