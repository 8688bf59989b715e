/*
 * Declares a method attribute that may appear several times on one method and stores a contract
 * string and a flag; the one-argument constructor passes false for that flag.
 */
using System;

namespace DorneDex.Agent.Config.Annotations
{
	/// <summary>
	/// Provider contract annotation for a method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContractAnnotationAttribute : Attribute
	{
		public ContractAnnotationAttribute([NotNull] string contract)
			: this(contract, false)
		{
		}

		public ContractAnnotationAttribute([NotNull] string contract, bool forceFullStates)
		{
			Contract = contract;
			ForceFullStates = forceFullStates;
		}

		[NotNull]
		public string Contract { get; private set; }

		public bool ForceFullStates { get; private set; }
	}
}
