/*
 * Holds process-wide security settings. RootIdentity is a settable identity that TaskTools
 * impersonates when it retries work. SecurityProtocol picks protocol flags from the operating
 * system version reported by OsUtils and logs both the inputs and the result.
 */
using Net.Tortevik.DorneDex.Tools.OS;
using Net.Tortevik.DorneDex.Tools.Services;
using System;
using System.Diagnostics;
using System.Net;
using System.Security.Principal;
using NLog;

namespace Net.Tortevik.DorneDex.Tools.Security
{
	/// <summary>
	/// Контекст выполнения запущенной программы
	/// </summary>
	public static class ApplicationContext
	{
		public static WindowsIdentity RootIdentity { get; set; }

		private const SecurityProtocolType SecurityProtocols1 = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
		private const SecurityProtocolType SecurityProtocols2 = (SecurityProtocolType)16368;

		public static SecurityProtocolType SecurityProtocol
		{
			get
			{
				OsUtils.GetOSVersion(out var majorVersion, out var spversion);
				Log.Debug($"{nameof(SecurityProtocol)}. Evaluate scurity protocol for OS version: \"{majorVersion}\"; SP version: \"{spversion}\".");

				SecurityProtocolType rez;

				var sweet7 = new Version(10, 0, 14393);
				// For versions up to and including 10.0.14393, a service pack version above 0.0.0
				// selects SecurityProtocols2; otherwise these versions get the explicit Ssl3, Tls,
				// Tls11 and Tls12 set. Any later version always gets SecurityProtocols2.
				if (majorVersion <= sweet7)
				{
					//euristic
					rez = spversion > new Version(0, 0, 0)
						? SecurityProtocols2
						: SecurityProtocols1;
				}
				else
				{
					rez = SecurityProtocols2;
				}

				Log.Debug($"{nameof(SecurityProtocol)}. Return: \"{rez}\".");
				return rez;
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
