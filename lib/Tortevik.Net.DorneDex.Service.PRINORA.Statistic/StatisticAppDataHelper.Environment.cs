using System;
using System.Globalization;
using System.Xml.Linq;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Statistic
{
	/// <summary>
	/// The piece of the partial StatisticAppDataHelper (038 PRINORA/Statistic) that GetStatistic
	/// calls for the environment section: the shape of the machine the agent runs on, never its
	/// name or its user.
	/// </summary>
	public static partial class StatisticAppDataHelper
	{
		/// <summary>
		/// The operating system, the runtime, the bitness and the processors, and the culture and
		/// time zone offset. A failure is written as the section's Error element, as the other
		/// sections do.
		/// </summary>
		private static XNode GetEnvironmentNode()
		{
			var xElement = new XElement("Environment");
			try
			{
				xElement.Add(new XAttribute("OsPlatform", Environment.OSVersion.Platform.ToString()),
				             new XAttribute("OsVersion", Environment.OSVersion.Version.ToString()),
				             new XAttribute("Is64BitOperatingSystem", Environment.Is64BitOperatingSystem),
				             new XAttribute("Is64BitProcess", Environment.Is64BitProcess),
				             new XAttribute("ProcessorCount", Environment.ProcessorCount),
				             new XAttribute("ClrVersion", Environment.Version.ToString()),
				             new XAttribute("Culture", CultureInfo.CurrentCulture.Name),
				             new XAttribute("UiCulture", CultureInfo.CurrentUICulture.Name),
				             new XAttribute("UtcOffset", TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes));
			}
			catch (Exception exception)
			{
				xElement.Add(new XElement("Error", new XElement("ErrorMessage", exception.Message)));
			}
			return xElement;
		}
	}
}
