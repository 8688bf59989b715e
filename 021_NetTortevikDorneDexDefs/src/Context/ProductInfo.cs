/*
 * Lazily loads one shared product provider on first access and returns the same instance
 * afterwards, with double-checked locking on a private lock object.
 */
#pragma warning disable 162
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using NLog;
using Net.Tortevik.DorneDex.Defs.Context;
using Net.Tortevik.DorneDex.Provider.Business;

namespace Net.Tortevik.DorneDex.Defs.Context
{
	/// <summary>
	/// Obsolete marked as an error, so any reference to this class fails to compile.
	/// </summary>
	[System.Obsolete("Use in Provider assembly", true)]
	public static class ProductInfo
	{
		#region nested types
		#endregion
		#region fields
		private const string ProductProviderAssemblyName = null;
		private const string ProductProviderClassName = null;
		private static readonly object SyncRoot = new object();
		#endregion

		#region properties
		/// <summary>
		/// Volatile, so reads outside the lock see the fully assigned provider.
		/// </summary>
		private static volatile IProductProvider _productProvider;
		public static IProductProvider ProductProvider
		{
			get
			{
				if (_productProvider == null)
				{
					lock (SyncRoot)
					{
						// A second check inside the lock stops two threads that both saw null from
						// loading twice.
						if (_productProvider == null)
						{
							ProviderPoint pp = new ProviderPoint(new ProviderEntry(null, null));
                            _productProvider = pp.LoadProductProvider();
						}
					}
				}
				return _productProvider;
			}
		}
		#endregion

		#region construct
		#endregion

		#region methods
		#endregion
	}
}
