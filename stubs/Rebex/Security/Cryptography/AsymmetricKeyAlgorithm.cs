// Stand-in for Rebex.Security.Cryptography.AsymmetricKeyAlgorithm (Rebex is not served): the
// programs register extra key algorithms at start (Ed25519); this keeps the factories registered,
// in order, for the Rebex stand-ins to ask by algorithm name.
using System;
using System.Collections.Generic;

namespace Rebex.Security.Cryptography
{
	public static class AsymmetricKeyAlgorithm
	{
		private static readonly List<Func<string, object>> Factories = new List<Func<string, object>>();

		public static void Register(Func<string, object> factory)
		{
			if (factory == null) throw new ArgumentNullException(nameof(factory));
			lock (Factories)
			{
				if (!Factories.Contains(factory)) Factories.Add(factory);
			}
		}

		/// <summary>
		/// The first registered algorithm object for <paramref name="algorithmName"/>, or null.
		/// </summary>
		public static object Create(string algorithmName)
		{
			lock (Factories)
			{
				foreach (var factory in Factories)
				{
					var algorithm = factory(algorithmName);
					if (algorithm != null) return algorithm;
				}
			}
			return null;
		}
	}
}
