/*
 * Connects and disconnects a network share through the mpr.dll networking functions instead of a
 * child process. Callers set ShareName, LocalDrive and the option properties, then call MapDrive,
 * UnMapDrive or RestoreDrives; the ZMapDrive and ZUnMapDrive workers read that instance state at
 * call time. Mapping can cancel an existing connection first. For error 1312 with a user name
 * lacking a domain, it retries once with the share's server name as the domain. Unmapping polls
 * the cancel call for up to 30 seconds and tolerates selected error codes. Static helpers split
 * UNC paths into server and share parts.
 */
using NLog;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace  Net.Tortevik.DorneDex.Destination.Folder.Network
{
  using Defs = Net.Tortevik.DorneDex.Defs;
  public class NetworkDrive2
  {
    #region Methods

    /// <summary>
    /// The A exports take ANSI strings, which match the default string marshalling of DllImport.
    /// </summary>
    [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2A")]
    private static extern int WNetAddConnection2A(ref StructNetResource pstNetRes
      , string psPassword, string psUsername, int piFlags);

    [DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2A")]
    private static extern int WNetCancelConnection2A(string psName
      , int piFlags, int pfForce);

    [DllImport("mpr.dll", EntryPoint = "WNetRestoreConnectionW")]
    private static extern int WNetRestoreConnectionW(int phWnd
      , string psLocalDrive);

    #endregion Methods

    #region Constants

    private const int RESOURCETYPE_DISK = 1;

    /// <summary>
    /// The flag values are distinct bits, so ZMapDrive's additions equal a bitwise OR as long as
    /// each flag is added only once.
    /// </summary>
    private const int CONNECT_INTERACTIVE = 0x8;
    private const int CONNECT_PROMPT = 0x10;
    private const int CONNECT_UPDATE_PROFILE = 0x1;
    private const int CONNECT_REDIRECT = 0x80;
    private const int CONNECT_COMMANDLINE = 0x800;
    private const int CONNECT_CMD_SAVECRED = 0x1000;

    #endregion Constants

    #region Data Members

    private string _lsDrive = "s:";      // Default drive to be mapped, we dont like A: B: or C:

    private bool _lfSaveCredentials;
    private bool _lfPersistent;
    private bool _lfForce;
    private bool _lsPromptForCredentials;

    #endregion Data Members

    #region Structures

    /// <summary>
    /// This struct is passed by reference to WNetAddConnection2A, so its field order must follow
    /// the native NETRESOURCE layout; C# structs are laid out sequentially by default.
    /// </summary>
    private struct StructNetResource
    {
      public int iScope;
      public int iType;
      public int iDisplayType;
      public int iUsage;
      public string sLocalName;
      public string sRemoteName;
      public string sComment;
      public string sProvider;
    }

    #endregion Structures

    #region Properties

    public string ShareName { get; set; } = @"\\Server\C$";

    public bool SaveCredentials
    {
      get => _lfSaveCredentials;
      set => _lfSaveCredentials = value;
    }

    public bool Persistent
    {
      get => _lfPersistent;
      set => _lfPersistent = value;
    }

    public bool Force
    {
      get => _lfForce;
      set => _lfForce = value;
    }

    public bool PromptForCredentials
    {
      get => _lsPromptForCredentials;
      set => _lsPromptForCredentials = value;
    }

    /// <summary>
    /// Only the first character is kept and a colon appended: "Z" and "Zed" both give "Z:". An
    /// empty value clears the drive, which makes ZUnMapDrive fall back to ShareName. A null value
    /// throws when Length is read.
    /// </summary>
    public string LocalDrive
    {
      get => _lsDrive;
      set
      {
        if (value.Length >= 1)
        {
          _lsDrive = value.Substring(0, 1) + ":";
        }
        else
        {
          _lsDrive = string.Empty;
        }
      }
    }

    #endregion Properties

    #region Constructors

    public NetworkDrive2()
    {
    }
    #endregion Constructors

    #region Methods

    public void MapDrive()
    {
      ZMapDrive(null, null);
    }

    public void MapDrive(string password)
    {
      ZMapDrive(null, password);
    }

    public void MapDrive(string username, string password)
    {
      ZMapDrive(username, password);
    }

    /// <summary>
    /// Uses the Force property as the force argument of the cancel call.
    /// </summary>
    public void UnMapDrive()
    {
      ZUnMapDrive(_lfForce);
    }

    public void RestoreDrives()
    {
      zRestoreDrive();
    }

    /// <summary>
    /// Reads ShareName, LocalDrive and the option fields at call time, so they must be set before
    /// mapping.
    /// </summary>
    private void ZMapDrive(string psUsername, string psPassword)
    {
      Log.Debug("{0}. Begin. Username: \"{1}\"; PasswordLentg: \"{2}\"; Environment.UserName: \"{3}\"; Environment.UserDomainName: \"{4}\"; Environment.UserInteractive: \"{5}\".",
        nameof(ZMapDrive), psUsername, string.IsNullOrEmpty(psPassword) ? 0 : psPassword.Length, Environment.UserName, Environment.UserDomainName, Environment.UserInteractive);

      try
      {
        // iType 1 equals RESOURCETYPE_DISK.
        StructNetResource structNetRes = new StructNetResource
        {
          iScope = 2
          , iType = 1
          , iDisplayType = 3
          , iUsage = 1
          , sRemoteName = ShareName
          , sLocalName = _lsDrive
        };

        int liFlags = 0;

        // For example, SaveCredentials and Persistent together give 0x1000 + 0x1 = 0x1001, and
        // PromptForCredentials adds 0x8 + 0x10 = 0x18.
        if (_lfSaveCredentials) liFlags = liFlags + CONNECT_CMD_SAVECRED;
        if (_lfPersistent) liFlags = liFlags + CONNECT_UPDATE_PROFILE;
        if (_lsPromptForCredentials) liFlags += (CONNECT_INTERACTIVE + CONNECT_PROMPT);

        // Empty credentials are passed as null rather than as empty strings.
        if (psUsername == string.Empty) psUsername = null;
        if (psPassword == string.Empty) psPassword = null;

        int liRetval;

        // With Force set, any existing connection is cancelled first; a failure there is only
        // logged, so mapping still goes ahead.
        if (_lfForce)
        {
          Log.Debug("{0}. Force drive unmapping...", nameof(ZMapDrive));
          try
          {
            ZUnMapDrive(_lfForce);
          }
          catch (Exception exc)
          {
            Log.Warn(exc, "{0}. Just trace the Exception on drive unmapping.", nameof(ZMapDrive));
          }
        }

        Log.Debug("{0}. Invoke WNetAddConnection2A function... NetRes: \"{1}\"; Flags: \"{2}\".", nameof(ZMapDrive), structNetRes, liFlags);
        liRetval = WNetAddConnection2A(ref structNetRes, psPassword, psUsername, liFlags);
        Log.Debug("{0}. WNetAddConnection2A result: \"{1}\".", nameof(ZMapDrive), liRetval);

        // Only positive return values count as errors.
        if (liRetval > 0)
        {
          Win32Exception w32Exc = new Win32Exception(liRetval);
          switch (liRetval)
          {
            // Code 1219 is only logged, and the mapping is treated as successful.
            case 1219:
              Log.Debug(w32Exc, "{0}. Just trace the exception.", nameof(ZMapDrive));
              break;
            // For 1312 with a user name lacking a domain, the connection is retried once with the
            // ShareName server as the domain, so \\srv\share and bob give srv\bob. If that also
            // fails, an InvalidOperationException is thrown whose inner exception carries the
            // first code, not the second.
            case 1312:
              string userName;
              string domen;
              Defs.Communication.UserCredentials.ExtractUserData(psUsername, out userName, out domen);

              if (string.IsNullOrEmpty(domen))
              {
                string serverName = GetServerName(ShareName);
                string fullUserName = serverName + "\\" + userName;
                liRetval = WNetAddConnection2A(ref structNetRes, psPassword, fullUserName, liFlags);
                if (liRetval > 0)
                {
                  throw new InvalidOperationException(string.Format(Client.Resources.Data.Strings.Dst_FolderConnectionWithoutDomainError2, serverName, userName), w32Exc);
                }
                break;
              }
              throw w32Exc;
            default:
              throw w32Exc;
          }
        }
      }
      catch (Exception exc)
      {
        Log.Error(exc, nameof(ZMapDrive));
        throw;
      }
      Log.Debug("{0}. Return.", nameof(ZMapDrive));
    }

    /// <summary>
    /// Cancels by local drive when one is set, otherwise by ShareName.
    /// </summary>
    private void ZUnMapDrive(bool pfForce)
    {
      Log.Debug("{0}. Begin. Force: \"{1}\".", nameof(ZUnMapDrive), pfForce);
      try
      {
        // flags becomes 1 when Persistent is set, the same bit as CONNECT_UPDATE_PROFILE.
        int flags = 0;
        if (_lfPersistent) flags++;
        string name = string.IsNullOrEmpty(_lsDrive) ? ShareName : _lsDrive;

        if (!string.IsNullOrEmpty(name))
        {
          int retVal;

          Stopwatch sw = Stopwatch.StartNew();

          try
          {
            // Repeats the cancel call once a second while it fails, for up to about 30 seconds;
            // code 2250 ends the loop at once.
            do
            {
              Log.Debug("{0}. Invoke {1}... ShareName: \"{2}\"; Flags: \"{3}\".", nameof(ZUnMapDrive), nameof(WNetCancelConnection2A), name, flags);
              retVal = WNetCancelConnection2A(name, flags, Convert.ToInt32(pfForce));
              Log.Debug("{0}. {1} Result: \"{2}\".", nameof(ZUnMapDrive), nameof(WNetCancelConnection2A), retVal);

              if (retVal == 2250)
              {
                break;
              }

              if (retVal != 0)
              {
                Log.Debug("{0}. Pause: \"{1}\".", nameof(ZUnMapDrive), 1000);
                Thread.Sleep(1000);
              }

            } while (retVal != 0 && sw.ElapsedMilliseconds < 30000);
          }
          finally
          {
            sw.Stop();
          }

          // Codes 2250 and 2404 are always tolerated; other codes throw only when forced and are
          // otherwise just logged.
          if (retVal > 0)
          {
            Win32Exception w32Exc = new Win32Exception(retVal);
            switch (retVal)
            {
              case 2250: //The specified network connection is not present.
              case 2404: //The drive cannot be disconnected from Windows because there are programs and files on this drive that are being used.
                break;
              default:
                if (pfForce) throw w32Exc;
                break;
            }
            Log.Debug(w32Exc, "{0}. Just trace the exception.", nameof(ZUnMapDrive));
          }
        }
        else
        {
          Log.Debug("{0}. ShareName is empty and it does not needed to be disconnected.", nameof(ZUnMapDrive));
        }
      }
      catch (Exception exc)
      {
        Log.Error(exc, nameof(ZUnMapDrive));
        throw;
      }
      Log.Debug("{0}. Return.", nameof(ZUnMapDrive));
    }

    /// <summary>
    /// Any positive return is thrown as Win32Exception.
    /// </summary>
    private void zRestoreDrive()
    {
      int liRetval = WNetRestoreConnectionW(0
        , null);

      if (liRetval > 0) throw new Win32Exception(liRetval);
    }

    /// <summary>
    /// Keeps the server and share segments of a UNC path, so \\srv\share\dir\file.txt gives
    /// \\srv\share. Both separator characters are accepted after the prefix. A path that does not
    /// start with two DirectorySeparatorChar characters gives an empty string.
    /// </summary>
    public static string GetShareName(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        return string.Empty;
      }
      if (!path.StartsWith($"{Path.DirectorySeparatorChar}{Path.DirectorySeparatorChar}"))
      {
        return string.Empty;
      }
      return
        $"{Path.DirectorySeparatorChar}{Path.DirectorySeparatorChar}{string.Join(Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture), path.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).Take(2))}";
    }

    /// <summary>
    /// Returns the first non-empty segment of any path, UNC or not: \\srv\share gives srv and
    /// C:\data gives C:.
    /// </summary>
    public static string GetServerName(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        return string.Empty;
      }
      return path.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;
    }

    public static bool IsPathUnc(string path)
    {
      return !string.IsNullOrEmpty(path) && path.StartsWith(@"\\");
    }

    #endregion Methods

    #region Log

    private static Logger Log => LogManager.GetCurrentClassLogger();

    #endregion

    /// <summary>
    /// Lists the configured options; it includes no credentials, since the instance does not store
    /// them.
    /// </summary>
    public override string ToString()
    {
      return $"{nameof(Force)}:\"{Force}\"; {nameof(LocalDrive)}:\"{LocalDrive}\"; {nameof(SaveCredentials)}:\"{SaveCredentials}\"; " +
                $"{nameof(ShareName)}:\"{ShareName}\"; {nameof(Persistent)}:\"{Persistent}\"; {nameof(PromptForCredentials)}:\"{PromptForCredentials}\"";
    }
  }
}
