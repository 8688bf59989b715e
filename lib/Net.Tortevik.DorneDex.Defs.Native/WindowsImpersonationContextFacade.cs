using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Net.Tortevik.DorneDex.Defs.Communication;
using NLog;

namespace Net.Tortevik.DorneDex.Defs.Native
{
	/// <summary>
	/// Runs the code of a using block as another Windows user: the one whose name and password are
	/// given (a logon), or the user of the process <c>processId</c>; disposing ends it. On other
	/// systems there is no Windows impersonation: the code runs as the program's own user, and the
	/// facade says so in the log.
	/// </summary>
	public sealed class WindowsImpersonationContextFacade : IDisposable
	{
		private const int Logon32LogonInteractive = 2;
		private const int Logon32ProviderDefault = 0;
		private const uint TokenQuery = 0x0008;
		private const uint TokenDuplicate = 0x0002;
		private const uint TokenImpersonate = 0x0004;

		private IntPtr _token = IntPtr.Zero;
		private WindowsImpersonationContext _context;

		public WindowsImpersonationContextFacade(UserCredentials credentials)
			: this(credentials?.Domain, credentials?.UserName, credentials?.Password)
		{
		}

		/// <summary>
		/// With <paramref name="processId"/>, the user of that process; else the user
		/// <paramref name="domain"/>\<paramref name="userName"/>.
		/// </summary>
		public WindowsImpersonationContextFacade(string domain = null, string userName = null, string password = null, int? processId = null)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				Log.Debug("{0}. No Windows impersonation on this system; the code runs as the current user. User: \"{1}\"; ProcessId: \"{2}\".",
					nameof(WindowsImpersonationContextFacade), userName, processId);
				return;
			}

			try
			{
				if (processId != null)
				{
					using (var process = Process.GetProcessById(processId.Value))
						if (!OpenProcessToken(process.Handle, TokenQuery | TokenDuplicate | TokenImpersonate, out _token))
							throw new Win32Exception(Marshal.GetLastWin32Error());
				}
				else if (!LogonUser(userName, string.IsNullOrEmpty(domain) ? "." : domain, password, Logon32LogonInteractive, Logon32ProviderDefault, out _token))
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}

				_context = WindowsIdentity.Impersonate(_token);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Whether the code runs as the other user now (false where Windows impersonation does not
		/// exist).
		/// </summary>
		public bool IsImpersonated => _context != null;

		public static WindowsImpersonationContextFacade LogIn(UserCredentials credentials) => new WindowsImpersonationContextFacade(credentials);

		public void Dispose()
		{
			_context?.Undo();
			_context?.Dispose();
			_context = null;
			if (_token != IntPtr.Zero)
			{
				CloseHandle(_token);
				_token = IntPtr.Zero;
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr handle);
	}
}
