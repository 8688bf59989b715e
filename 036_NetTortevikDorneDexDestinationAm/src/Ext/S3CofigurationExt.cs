using Amazon.S3;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.Ext
{
	/// <summary>Extension methods for S3 configurations.</summary>
	public static class S3CofigurationExt
	{
		/// <summary>Gets storage class.</summary>
		/// <param name="configuration">The configuration.</param>
		/// <returns>The storage class.</returns>
		public static S3StorageClass GetStorageClass(this S3Configuration configuration)
		{
			// The configured name is converted by S3StorageClasses.FindValue, including its alias
			// handling.
			return S3StorageClasses.FindValue(configuration.StorageClass);
		}

		/// <summary>Tries to get storage class.</summary>
		/// <param name="configuration">The configuration.</param>
		/// <param name="storageClass">The storage class or null.</param>
		/// <returns><c>true</c> if the configuration has a storage class; otherwise, <c>false</c>.</returns>
		public static bool TryGetStorageClass(this IS3Configuration configuration, out S3StorageClass storageClass)
		{
			// Only an S3Configuration carries a storage class; any other implementation gives
			// false with a null class.
			var s3Configuration = configuration as S3Configuration;
			if (s3Configuration != null)
			{
				storageClass = GetStorageClass(s3Configuration);
				return true;
			}

			storageClass = null;
			return false;
		}
	}
}
