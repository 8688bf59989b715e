/*
 * Turns a configured storage-class name into an S3StorageClass. Four SDK member names are matched
 * first, ignoring case. Any other text has its last dot-separated segment taken, mapped from a
 * member name to its alias through StorageClassAliases, and handed to the SDK lookup. Each step is
 * logged at debug level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.S3;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	/// <summary>
	/// String to S3 Storage Class values converter.
	/// </summary>
	public class S3StorageClasses
	{
		/// <summary>Gets S3 storage class value from string.</summary>
		/// <param name="name">The string value.</param>
		/// <returns>S3 the storage class or null.</returns>
		public static S3StorageClass FindValue(string name)
		{
			// Log builds its logger on each access, so it is read once per call.
			var log = Log;
			log.Debug("{0}. Begin. Name: \"{1}\".", nameof(FindValue), name);

			S3StorageClass result;
			if (nameof(S3StorageClass.Standard).Equals(name, StringComparison.InvariantCultureIgnoreCase))
			{
				log.Debug("{0}. Use: \"{1}\".", nameof(FindValue), S3StorageClass.Standard);
				result = S3StorageClass.Standard;
			}
			else if (nameof(S3StorageClass.StandardInfrequentAccess).Equals(name, StringComparison.InvariantCultureIgnoreCase))
			{
				log.Debug("{0}. Use: \"{1}\".", nameof(FindValue), S3StorageClass.StandardInfrequentAccess);
				result = S3StorageClass.StandardInfrequentAccess;
			}
			else if (nameof(S3StorageClass.OneZoneInfrequentAccess).Equals(name, StringComparison.InvariantCultureIgnoreCase))
			{
				log.Debug("{0}. Use: \"{1}\".", nameof(FindValue), S3StorageClass.OneZoneInfrequentAccess);
				result = S3StorageClass.OneZoneInfrequentAccess;
			}
			else if (nameof(S3StorageClass.ReducedRedundancy).Equals(name, StringComparison.InvariantCultureIgnoreCase))
			{
				log.Debug("{0}. Use: \"{1}\".", nameof(FindValue), S3StorageClass.ReducedRedundancy);
				result = S3StorageClass.ReducedRedundancy;
			}
			else
			{
				// For example, "S3StorageClass.ReducedRedundancy" misses the exact checks and
				// yields "ReducedRedundancy", which the alias step turns into
				// "REDUCED_REDUNDANCY". A null name fails every Equals and throws here at Split.
				var fieldName = name.Split('.').Where(x => !string.IsNullOrEmpty(x)).LastOrDefault();
				// Alias lookup is case-sensitive; an unmatched segment passes through unchanged.
				fieldName = StorageClassAliases().Where(x => x.Item1 == fieldName).Select(x => x.Item2).DefaultIfEmpty(fieldName).FirstOrDefault();
				log.Debug("{0}. Find value: \"{1}\"; Field name: \"{2}\".", nameof(FindValue), name, fieldName);
				result = S3StorageClass.FindValue(fieldName);
			}

			log.Debug("{0}. Return: \"{1}\".", nameof(FindValue), result);
			return result;
		}

		#region Private

		private static Logger Log => LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Pairs of an SDK member name and its alias, in the order the lookup above expects.
		/// </summary>
		internal static IEnumerable<(string, string)> StorageClassAliases()
		{
			yield return (nameof(S3StorageClass.ReducedRedundancy), "REDUCED_REDUNDANCY");
			yield return (nameof(S3StorageClass.StandardInfrequentAccess), "STANDARD_IA");
			yield return (nameof(S3StorageClass.OneZoneInfrequentAccess), "ONEZONE_IA");
			yield return (nameof(S3StorageClass.Standard), "STANDARD");
		}

		#endregion
	}
}
