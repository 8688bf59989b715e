using System;
using System.Globalization;
using System.Text;

namespace Net.Tortevik.DorneDex.Defs.Native
{
	/// <summary>
	/// What the product needs to talk to console programs.
	/// </summary>
	public static class CommandLineHelper
	{
		/// <summary>
		/// The encoding console programs write in: the OEM code page of the system's language on
		/// Windows, UTF-8 elsewhere.
		/// </summary>
		public static Encoding GetCliEncoding()
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				try
				{
					return Encoding.GetEncoding(CultureInfo.InstalledUICulture.TextInfo.OEMCodePage);
				}
				catch (ArgumentException)
				{
				}
				catch (NotSupportedException)
				{
				}
			}

			return new UTF8Encoding(false);
		}
	}
}
