using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Net.Tortevik.DorneDex.Defs.Communication;

namespace Net.Tortevik.DorneDex.Defs.Native
{
	/// <summary>
	/// Runs the code inside a using block under another Windows account until Dispose: an account
	/// logged on with its password, or the account of a running process. Impersonation needs
	/// Windows: elsewhere a process has no Windows account to take on, so the code runs as this
	/// process's own user, while an account given by name and password throws
	/// PlatformNotSupportedException.
	/// </summary>
	public sealed class WindowsImpersonationContextFacade : IDisposable
	{
		private const int Logon32LogonInteractive = 2;
		private const int Logon32LogonNewCredentials = 9;
		private const int Logon32ProviderDefault = 0;
		private const int Logon32ProviderWinnt50 = 3;
		private const uint TokenQuery = 0x0008;
		private const uint TokenDuplicate = 0x0002;
		private const uint TokenImpersonate = 0x0004;

		private IntPtr _token;
		private WindowsImpersonationContext _context;

		public WindowsImpersonationContextFacade(UserCredentials credentials)
			: this(credentials?.Domain, credentials?.UserName, credentials?.Password)
		{
		}

		/// <summary>
		/// With <paramref name="processId"/>, the account of that process; else the account
		/// <paramref name="domain"/>\<paramref name="userName"/>.
		/// </summary>
		public WindowsImpersonationContextFacade(string domain = null, string userName = null, string password = null, int? processId = null)
		{
			if (processId == null && string.IsNullOrEmpty(userName)) throw new ArgumentNullException(nameof(userName));

			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				if (processId != null) return;
				throw new PlatformNotSupportedException("Impersonating a Windows account needs Windows.");
			}

			if (processId != null)
			{
				using (var process = Process.GetProcessById(processId.Value))
				{
					if (!OpenProcessToken(process.Handle, TokenQuery | TokenDuplicate | TokenImpersonate, out _token))
					{
						throw new Win32Exception(Marshal.GetLastWin32Error());
					}
				}
			}
			else
			{
				var domainName = string.IsNullOrEmpty(domain) ? "." : domain;
				if (!LogonUser(userName, domainName, password, Logon32LogonInteractive, Logon32ProviderDefault, out _token)
					&& !LogonUser(userName, domainName, password, Logon32LogonNewCredentials, Logon32ProviderWinnt50, out _token))
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
			}

			try
			{
				_context = WindowsIdentity.Impersonate(_token);
			}
			catch
			{
				CloseHandle(_token);
				_token = IntPtr.Zero;
				throw;
			}
		}

		/// <summary>
		/// Impersonates the account of the credentials.
		/// </summary>
		public static WindowsImpersonationContextFacade LogIn(UserCredentials credentials)
		{
			if (credentials == null) throw new ArgumentNullException(nameof(credentials));

			return new WindowsImpersonationContextFacade(credentials.Domain, credentials.UserName, credentials.Password);
		}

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

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr handle);
	}
}
