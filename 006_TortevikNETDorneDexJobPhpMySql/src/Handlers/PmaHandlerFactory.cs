/*
 * Picks the phpMyAdmin handler class for an endpoint and returns an authenticated instance of it.
 * GetInstance tries each candidate in the version table in order, asking it for the server version
 * first without logging in and then after logging in. It then caches the chosen type per endpoint
 * in a shared concurrent dictionary, so later calls skip probing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA3;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA4;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA5;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers
{
	internal static class PmaHandlerFactory
	{
		/// <summary>
		/// Keep the entries in ascending order: selection takes the first bound at or above the
		/// probed version, and the last entry is also the fallback.
		/// </summary>
		private static IEnumerable<KeyValuePair<Version, Type>> PmaHandlers
		{
			get
			{
				yield return new KeyValuePair<Version, Type>(new Version(3, 4, 10), typeof(Pma3Handler));
				yield return new KeyValuePair<Version, Type>(new Version(5, 0, 99), typeof(Pma4Handler));
				yield return new KeyValuePair<Version, Type>(new Version(5, 1, 0), typeof(Pma5Handler));
			}
		}

		private static readonly ConcurrentDictionary<String, Type> CacheDict = new ConcurrentDictionary<String, Type>();

		/// <summary>
		/// An exception here becomes null, so the caller falls back to probing after
		/// authentication.
		/// </summary>
		private static Version GetShortVersion(IPmaHandler pmaHandler)
		{
			try
			{
				return pmaHandler.GetShortVersion(CancellationToken.None);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Returns an appropriate Pma version handler instance for endpoint and caches its type.
		/// </summary>
		internal static IPmaHandler GetInstance(String endPoint, String login, String password, String mySqlInstanceName)
		{
			var logger = Log;
			logger.Debug($"{nameof(GetInstance)}. Begin. EndPoint: \"{endPoint}\"; Login: \"{login}\"; Password.Length: \"{password?.Length}\", MySqlInstanceName: \"{mySqlInstanceName}\".");
			if (!CacheDict.TryGetValue(endPoint, out var pmaType))
			{
				logger.Trace($"{nameof(GetInstance)}. Find an instance in PMA handlers.");
				var acceptedVersion = new KeyValuePair<Version, Type>(null, null);
				var pmaVersionSequence = PmaHandlers.ToArray();
				var defaultVersion = new Version(0, 0, 0);
				foreach (var versionSequence in pmaVersionSequence)
				{
					var pmaHandler = CreatePmaHandler(versionSequence.Value, endPoint);
					if (pmaHandler != null)
					{
						var version = GetShortVersion(pmaHandler) ??
									  pmaHandler.TryAuthorizeAndGetVersion(endPoint, login, password, mySqlInstanceName);
						// Example: a reported 4.8.5 picks the 5.0.99 entry (Pma4Handler), and
						// 3.3.0 picks Pma3Handler; 5.2.1 exceeds every bound, so this probe is
						// rejected and the loop tries the next candidate.
						if (version != null && version != defaultVersion && pmaVersionSequence.Any(valuePair => valuePair.Key >= version))
						{
							acceptedVersion = pmaVersionSequence.FirstOrDefault(valuePair => valuePair.Key >= version);
							// The cached type comes from the table rather than from the candidate
							// that answered, so a Pma3Handler probe reporting 4.x caches
							// Pma4Handler.
							CacheDict.AddOrUpdate(endPoint, acceptedVersion.Value, (s, type) => acceptedVersion.Value);
							break;
						}
					}
				}

				// No usable version came back, so the newest handler is used; this choice is not
				// cached, and the next call probes again.
				if (acceptedVersion.Key == null)
				{
					acceptedVersion = pmaVersionSequence.Last();
				}

				pmaType = acceptedVersion.Value;
			}

			// A fresh instance is built even after probing, and exceptions from Authenticate here
			// reach the caller.
			var accepted = CreatePmaHandler(pmaType, endPoint);
			accepted?.Authenticate(login, password, mySqlInstanceName, CancellationToken.None);
			logger.Debug($"{nameof(GetInstance)}. Return: \"{accepted}\".");
			return accepted;
		}

		private static Version TryAuthorizeAndGetVersion(this IPmaHandler pmaHandler, String endPoint, String login, String password, String mySqlInstanceName)
		{
			var logger = Log;
			logger.Debug($"{nameof(TryAuthorizeAndGetVersion)}. Begin. PmaHandler: \"{pmaHandler}\"; EndPoint: \"{endPoint}\"; Login: \"{login}\"; Password.Length: \"{password?.Length}\" MySqlInstanceName: \"{mySqlInstanceName}\".");
			Version result;
			try
			{
				pmaHandler.Authenticate(login, password, mySqlInstanceName, CancellationToken.None);
				result = pmaHandler.GetShortVersion(CancellationToken.None);
			}
			catch (Exception ex)
			{
				logger.Error(ex, nameof(TryAuthorizeAndGetVersion));
				result = null;
			}

			logger.Debug($"{nameof(TryAuthorizeAndGetVersion)}. Return: \"{result}\".");
			return result;
		}

		private static IPmaHandler CreatePmaHandler(Type type, string endPoint)
		{
			// Reflection finds a public constructor taking one string; without one, or if the
			// object is not an IPmaHandler, the result is null and GetInstance skips that
			// candidate.
			return type.GetConstructor(new Type[] { typeof(string) })?.Invoke(new object[] { endPoint }) as IPmaHandler;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
