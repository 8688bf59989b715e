using System;

namespace Net.Tortevik.DorneDex.Job.Cli
{
	/// <summary>
	/// Command line helpers shared by the programs (the service reads its start options with them).
	/// An option is a name such as "-ConfigurePath", matched without regard to case, followed by its
	/// value as the next argument ("-ConfigurePath FILE") or joined to it by ':' or '='
	/// ("-ConfigurePath=FILE").
	/// </summary>
	public static class ProgramCommon
	{
		/// <summary>
		/// The value of option <paramref name="name"/>, or <paramref name="defaultValue"/> when the
		/// option is missing or has no value.
		/// </summary>
		public static string GetStringArgument(string[] args, string name, string defaultValue = null)
		{
			return TryGetArgument(args, name, out var found, out var value) && found && value != null ? value : defaultValue;
		}

		/// <summary>
		/// Null when option <paramref name="name"/> is missing; its value when it is followed by
		/// true/false (or 1/0); true when it stands alone, as a switch.
		/// </summary>
		public static bool? GetBoolArgument(string[] args, string name)
		{
			if (!TryGetArgument(args, name, out var found, out var value) || !found)
				return null;
			if (value == null)
				return true;
			if (bool.TryParse(value, out var result))
				return result;
			if (value == "1")
				return true;
			if (value == "0")
				return false;
			return true;
		}

		private static bool TryGetArgument(string[] args, string name, out bool found, out string value)
		{
			found = false;
			value = null;
			if (args == null || string.IsNullOrEmpty(name))
				return false;

			for (var i = 0; i < args.Length; i++)
			{
				var arg = args[i];
				if (arg == null)
					continue;
				if (string.Equals(arg, name, StringComparison.OrdinalIgnoreCase))
				{
					found = true;
					// The next argument is the value unless it is another option.
					if (i + 1 < args.Length && !IsOption(args[i + 1]))
						value = args[i + 1];
					return true;
				}
				if (arg.Length > name.Length && arg.StartsWith(name, StringComparison.OrdinalIgnoreCase) && (arg[name.Length] == ':' || arg[name.Length] == '='))
				{
					found = true;
					value = arg.Substring(name.Length + 1);
					return true;
				}
			}
			return true;
		}

		private static bool IsOption(string arg)
		{
			return arg != null && arg.Length > 1 && arg[0] == '-' && !char.IsDigit(arg[1]);
		}
	}
}
