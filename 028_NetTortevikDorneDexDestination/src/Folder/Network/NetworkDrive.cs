/*
 * Maps and unmaps network shares by running net.exe use as a hidden child process and decoding its
 * redirected output with the system's OEM code page. MapSharedFolder builds the command line and
 * waits up to 30 seconds. On one particular failure with a user name that has no domain part, it
 * retries once with the UNC host name prepended as the domain. A non-zero exit code becomes
 * InvalidOperationException carrying the error text. A timeout kills the process and throws
 * TimeoutException.
 */
using Net.Tortevik.DorneDex.Client.Resources.Data;
using NLog;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Net.Tortevik.DorneDex.Destination.Folder.Network
{
  internal static class NetworkDrive
  {
    private const int PermissionErrorCode = 5;
    private const string NetCommand = "net.exe";

    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    private static extern int GetSystemDefaultLCID();

    public static void MapSharedFolder(string path, string userName, string password)
    {
      MapSharedFolder(string.Empty, path, userName, password);
    }

    public static void MapSharedFolder(string localDrive, string path, string userName, string password)
    {
      // The password is logged only as a fixed mask.
      Log.Debug("{0}. LocalDrive: \"{1}\"; Path: \"{2}\"; UserName: \"{3}\"; Password: \"{4}\"", nameof(MapSharedFolder), localDrive, path, userName, "********");

      if (path == null)
      {
        throw new ArgumentNullException(nameof(path));
      }
      // Null credentials become empty strings; an empty userName then produces no /user switch.
      if (userName == null)
      {
        userName = string.Empty;
      }
      if (password == null)
      {
        password = string.Empty;
      }

      // net.exe output is decoded with the OEM code page of the system default locale, which comes
      // from GetSystemDefaultLCID.
      int oemCpi = CultureInfo.GetCultureInfo(GetSystemDefaultLCID()).TextInfo.OEMCodePage;

      // A non-empty value with no trailing colon gets one, so "Z" becomes "Z:".
      string driveLetter = localDrive == null
        ? string.Empty
        : (localDrive.Length > 0 && !localDrive.EndsWith(":")) ? (localDrive + ":") : localDrive;
      string userSwitch = string.IsNullOrEmpty(userName) ? string.Empty : string.Format("/user:{0}", userName);

      // Drive "Z" with user bob gives: use Z: "\\srv\share" "/user:bob" "pw" /persistent:no /yes.
      // Without a user name, the empty switch is still passed as a quoted empty argument.
      string args = string.Format("use {0} \"{1}\" \"{2}\" \"{3}\" /persistent:no /yes",
          driveLetter, EscapeArgument(path), EscapeArgument(userSwitch), EscapeArgument(password));

      ProcessStartInfo startInfo = new ProcessStartInfo
      {
        FileName = NetCommand,
        Arguments = args,
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardError = true,
        RedirectStandardOutput = true,
        StandardOutputEncoding = Encoding.GetEncoding(oemCpi),
        StandardErrorEncoding = Encoding.GetEncoding(oemCpi),
      };

      Process proc = new Process { StartInfo = startInfo };
      proc.Start();

      // Waits up to 30 seconds; stderr is read only after the process has exited.
      if (proc.WaitForExit(30 * 1000))
      {
        int exitCode = proc.ExitCode;
        string err = proc.StandardError.ReadToEnd();

        // Exit code 2, with error text that contains the PermissionErrorCode digits and a user
        // name lacking a domain, triggers a retry with the UNC host as domain: path \\srv\share
        // and user bob retry as srv\bob. The retried name contains a backslash, so the recursion
        // stops after one level.
        if (exitCode == 2
          && !string.IsNullOrEmpty(err)
          && err.Contains(PermissionErrorCode.ToString(CultureInfo.InvariantCulture))
          && !IsUserNameContainsDomain(userName))
        {
          string userDomain = GetHostNameFromUnc(path);
          if (!string.IsNullOrEmpty(userDomain))
          {
            string fullUserName = CombineUserName(userDomain, userName);
            MapSharedFolder(localDrive, path, fullUserName, password);
            return;
          }
        }

        // An exit code 2 that misses the retry conditions falls through to here and throws with
        // the stderr text.
        if (exitCode != 0)
        {
          throw new InvalidOperationException(err);
        }
      }
      else
      {
        // On timeout the process is killed; a failed kill is only logged, so the TimeoutException
        // still reaches the caller.
        try
        {
          proc.Kill();
        }
        catch (Exception exception)
        {
          Log.Error(exception, nameof(MapSharedFolder));
        }
        throw new TimeoutException(Strings.Dst_FolderNetworkDriveMapTimedOutError);
      }
    }

    /// <summary>
    /// Escapes a value for use inside double quotes on a Windows command line. Backslashes before a
    /// quote are doubled and the quote is escaped, so a\"b becomes a\\\"b. Trailing backslashes are
    /// doubled, so C:\dir\ becomes C:\dir\\ and the closing quote the caller adds is not escaped.
    /// </summary>
    private static string EscapeArgument(string value)
    {
      string escaped = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
      return Regex.Replace(escaped, "(\\\\+)$", "$1$1");
    }

    private static bool IsUserNameContainsDomain(string userName)
    {
      if (string.IsNullOrEmpty(userName))
      {
        return false;
      }
      return userName.Contains("\\") || userName.Contains("@");
    }

    private static string CombineUserName(string domain, string userName)
    {
      return domain + "\\" + userName;
    }

    /// <summary>
    /// Returns the first non-empty segment of a UNC path, so \\srv\share\dir gives srv. A non-UNC
    /// path gives an empty string, which means no retry.
    /// </summary>
    private static string GetHostNameFromUnc(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        return string.Empty;
      }
      if (!path.StartsWith(@"\\"))
      {
        return string.Empty;
      }
      return path.Split('\\').FirstOrDefault(x => !string.IsNullOrEmpty(x));
    }

    /// <summary>
    /// Removes a mapping with net use /delete, under the same code page and 30-second limit as
    /// mapping.
    /// </summary>
    public static void UnmapDrive(string name)
    {
      Log.Debug("{0}. Name: \"{1}\"", nameof(UnmapDrive), name);

      if (name == null)
      {
        throw new ArgumentNullException(nameof(name));
      }

      int oemCpi = CultureInfo.GetCultureInfo(GetSystemDefaultLCID()).TextInfo.OEMCodePage;

      string args = string.Format("use \"{0}\" /delete /yes", EscapeArgument(name));
      ProcessStartInfo startInfo = new ProcessStartInfo
      {
        FileName = NetCommand,
        Arguments = args,
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardError = true,
        RedirectStandardOutput = true,
        StandardOutputEncoding = Encoding.GetEncoding(oemCpi),
        StandardErrorEncoding = Encoding.GetEncoding(oemCpi),
      };

      Process proc = new Process { StartInfo = startInfo };
      proc.Start();
      if (proc.WaitForExit(30 * 1000))
      {
        if (proc.ExitCode != 0)
        {
          throw new InvalidOperationException(proc.StandardError.ReadToEnd());
        }
      }
      else
      {
        try
        {
          proc.Kill();
        }
        catch (Exception exception)
        {
          Log.Error(exception, nameof(UnmapDrive));
        }
        throw new TimeoutException(Strings.Dst_FolderNetworkDriveUnmapTimeOutError);
      }
    }

    #region Log

    /// <summary>
    /// A new logger lookup is made on every access rather than being cached in a field.
    /// </summary>
    private static Logger Log => LogManager.GetCurrentClassLogger();

    #endregion
  }
}
