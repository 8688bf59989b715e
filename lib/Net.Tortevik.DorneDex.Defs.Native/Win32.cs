using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Net.Tortevik.DorneDex.Defs.Native
{
	/// <summary>
	/// File system rights the service sets on the folders it writes (its log folders).
	/// </summary>
	public static class Win32
	{
		/// <summary>
		/// Gives everyone full control of a folder, inherited by the files and folders it will hold.
		/// On Windows this adds an allow rule for the World SID to the folder's ACL; elsewhere (Mono)
		/// the folder's mode is opened to read, write and enter for all users. Throws when the folder
		/// does not exist or the rights cannot be changed.
		/// </summary>
		public static void SetFullControlPermissionsToEveryone(string path)
		{
			SetFullControlPermissions(path, () => new SecurityIdentifier(WellKnownSidType.WorldSid, null), "a+rwx");
		}

		/// <summary>
		/// Gives the account the process runs under (the service's own) full control of a folder,
		/// inherited by the files and folders it will hold, and no other account. On Windows this adds
		/// an allow rule for the process's user SID to the folder's ACL; elsewhere (Mono) the folder's
		/// mode gives its owner read, write and enter. Throws when the folder does not exist or the
		/// rights cannot be changed.
		/// </summary>
		public static void SetFullControlPermissionsToCurrentAccount(string path)
		{
			SetFullControlPermissions(path, () => WindowsIdentity.GetCurrent().User, "u+rwx");
		}

		private static void SetFullControlPermissions(string path, Func<IdentityReference> account, string mode)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException(nameof(path));
			}

			var directory = new DirectoryInfo(path);
			if (!directory.Exists)
			{
				throw new DirectoryNotFoundException(path);
			}

			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				var security = directory.GetAccessControl();
				security.AddAccessRule(new FileSystemAccessRule(
					account(),
					FileSystemRights.FullControl,
					InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
					PropagationFlags.NoPropagateInherit,
					AccessControlType.Allow));
				directory.SetAccessControl(security);
				return;
			}

			var startInfo = new ProcessStartInfo("chmod")
			{
				UseShellExecute = false,
				RedirectStandardError = true,
				CreateNoWindow = true
			};
			startInfo.Arguments = mode + " \"" + directory.FullName.Replace("\"", "\\\"") + "\"";
			using (var process = Process.Start(startInfo))
			{
				var error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
				{
					throw new UnauthorizedAccessException(string.Format("chmod failed for \"{0}\": {1}", directory.FullName, error.Trim()));
				}
			}
		}
	}
}
