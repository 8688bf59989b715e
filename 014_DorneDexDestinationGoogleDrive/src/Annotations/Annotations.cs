namespace DorneDex.Destination.GoogleDrive.Annotations
{
	/// <summary>
	///   Specify the details of implicitly used symbol when it is marked
	///   with <see cref="MeansImplicitUseAttribute" />
	///   or <see cref="BaseTypeRequiresDerivedTypesAttribute" />.
	/// </summary>
	using System;

	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Default combines access, assignment and fixed-signature instantiation, value 7.
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

		/// <summary>
		///   Only entity marked with attribute considered used.
		/// </summary>
		Access = 1,

		/// <summary>
		///   Indicates implicit assignment to a member.
		/// </summary>
		Assign = 2,

		/// <summary>
		///   Indicates implicit instantiation of a type with fixed constructor signature.
		///   That means any unused constructor parameters won't be reported as such.
		/// </summary>
		InstantiatedWithFixedConstructorSignature = 4,

		/// <summary>
		///   Indicates implicit instantiation of a type.
		/// </summary>
		InstantiatedNoFixedConstructorSignature = 8
	}


	/// <summary>
	///   Specify what is considered to be used implicitly when marked
	///   with <see cref="MeansImplicitUseAttribute" /> or <see cref="UsedImplicitlyAttribute" />.
	/// </summary>
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>
		/// Default and Itself both equal 1, so only the marked entity counts as used unless Members
		/// is added.
		/// </summary>
		Default = Itself,
		Itself = 1,

		/// <summary>Members of entity marked with attribute are considered used.</summary>
		Members = 2,

		/// <summary>Inherited entities are considered used.</summary>
		WithMembers = Itself | Members
	}
}
