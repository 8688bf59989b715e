/*
 * Opens a Dropbox connection for a destination. It resolves the job's remote folder, creating it
 * if needed, and when debug logging is on it logs the account's space usage. CreateDropboxClient
 * builds a client with a seven-minute HTTP timeout, using the token chosen by GetTokenInfo.
 * Closing the connection only writes log entries.
 */
using System;
using System.Linq;
using System.Net.Http;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using NLog;
using Dropbox.Api;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Destination.OAuth2;
using System.Diagnostics;

namespace DorneDex.Destination.Dropbox.Impl
{
  public class DropboxConnection : ConnectionBase
  {
    private static Logger Log => LogManager.GetCurrentClassLogger();

    private readonly object _syncRoot;

    public DropboxConnection(IDestination destination)
      :base(destination)
    {
      _syncRoot = new object();
    }

    internal DropboxClient CreateDropboxClient()
    {
      Log.Debug("{0}. Begin.", nameof(CreateDropboxClient));

      // Every new client asks GetTokenInfo for its token, so an expiring token may be requested
      // again for each client.
      string accessToken = GetTokenInfo().AccessToken;

      var config = new DropboxClientConfig()
      {
        HttpClient = new HttpClient()
        {
          Timeout = TimeSpan.FromMinutes(7)
        }
      };


      DropboxClient dbx = new DropboxClient(accessToken, config);

      Log.Debug("{0}. Return: \"{1}\".", nameof(CreateDropboxClient), dbx);

      return dbx;
    }

    protected override void DoOpenConnection(bool rootFolderForEmptyPath = true)
    {
      var stopwatch = Stopwatch.StartNew();

      Log.Debug("{0}. sw: {1:0.000}. Begin.", nameof(DoOpenConnection), stopwatch.Elapsed.TotalSeconds);
      try
      {

      // The job path, or an empty string when there is no job info, is mapped to a remote path and
      // trimmed of separators at both ends; an empty result selects the root folder.
      string currentPath = Destination.FileHandler.ToRemotePath(Destination.JobDestinationInfo?.Path ?? string.Empty).Trim(DropboxFileHandler.PathSeparators);
      Log.Debug("{0}. CurrentPath: \"{1}\"", nameof(DoOpenConnection), currentPath);

      if (string.IsNullOrEmpty(currentPath))
      {
        Destination.FileHandler.CurrentFolder = (Destination.FileHandler as DropboxFileHandler).GetRootFolderInfo();
      }
      else
      {
        // An existing folder is reused, and the folder is created only when GetFolderByPath
        // returns null.
        Destination.FileHandler.CurrentFolder = (Destination.FileHandler as DropboxFileHandler).GetFolderByPath(currentPath) ?? (Destination.FileHandler as DropboxFileHandler).CreateFolderByPath(currentPath);
      }



      // Space usage is fetched only for the debug log. Any exception from it is caught and logged
      // as a warning, so it cannot make the open fail.
      if (Log.IsDebugEnabled)
      {

        try
        {

          using (DropboxClient dbx = CreateDropboxClient())
          {
            global::Dropbox.Api.Users.SpaceUsage spaceUsage = dbx.Users.GetSpaceUsageAsync().GetAwaiter().GetResult();
            // Allocation is a union: AsTeam and AsIndividual return null for the variant that
            // doesn't apply, so at most one of these two values is set.
            global::Dropbox.Api.Users.TeamSpaceAllocation teamSpaceAllocation = spaceUsage?.Allocation.AsTeam?.Value;
            global::Dropbox.Api.Users.IndividualSpaceAllocation individualSpaceAllocation = spaceUsage?.Allocation.AsIndividual?.Value;

            ulong? teamSpaceAllocated = teamSpaceAllocation?.Allocated;
            ulong? individualSpaceAllocated = individualSpaceAllocation?.Allocated;
            ulong? individualSpaceUsed = spaceUsage?.Used;

            Log.Debug("{0}. TeamSpaceAllocated: \"{1}\"; TeamSpaceUsed: \"{2}\"; IndividualSpaceAllocated: \"{3}\"; IndividualSpaceUsed: \"{4}\".", nameof(DoOpenConnection),
                teamSpaceAllocated, teamSpaceAllocation?.Used, individualSpaceAllocated, individualSpaceUsed);


          }
        }
        catch (Exception ex)
        {
          AggregateException aggregateException = ex as AggregateException;
          Exception flattenException;
          // For an AggregateException that TryFlatten can reduce, the flattened exception is
          // logged instead of the wrapper.
          if ((aggregateException != null) && aggregateException.TryFlatten(out flattenException))
          {
            Log.Warn(flattenException, nameof(DoOpenConnection));
          }
          else
          {
            Log.Warn(ex, nameof(DoOpenConnection));
          }
         }
      }
        }
        finally
        {
            Log.Debug("{0}. sw: {1:0.000}. Return.", nameof(DoOpenConnection), stopwatch.Elapsed.TotalSeconds);
        }
    }

    protected override void DoCloseConnection(bool dispose)
    {
      Log.Debug("{0}. Begin. Dispose: \"{1}\".", nameof(DoCloseConnection), dispose);

      Log.Debug("{0}. Return.", nameof(DoCloseConnection));
    }

    internal DropboxTokenInfo GetTokenInfo()
    {
      Log.Debug("{0}. Begin.", nameof(GetTokenInfo));

      DropboxTokenInfo tokenInfo;

      DropboxAccessInfo accesInfo = Destination.Configuration.AccessInfo as DropboxAccessInfo;
      if (accesInfo != null)
      {
        DropboxTokenInfo curTokenInfo = accesInfo.TokenInfo;
        if ((curTokenInfo != null) && !string.IsNullOrEmpty(curTokenInfo.AccessToken))
        {
          Log.Debug("{0}. Current token info: \"{1}\".", nameof(GetTokenInfo), curTokenInfo);
          // A token that has an expiry is fetched again through CommonTokenSource.RequestToken,
          // but only for a saved configuration (an Id that is not null and a LocalId that is not
          // zero). In every other case the stored token is used as it is.
          if (curTokenInfo.ExpiresAt.HasValue && (Destination.Configuration.Id != null) && (Destination.Configuration.Id.LocalId != 0))
          {
            Log.Debug("{0}. Get token from common token source.", nameof(GetTokenInfo));
            ITokenInfo newInfo = CommonTokenSource.RequestToken(Destination.Configuration);
            // The fresh token is returned wrapped in a new DropboxTokenInfo; this method does not
            // write it back into the access info.
            tokenInfo = new DropboxTokenInfo(newInfo.AccessToken, newInfo.TokenType, string.Empty, string.Empty, newInfo.RefreshToken, newInfo.ExpiresAt);
          }
          else
          {
            Log.Debug("{0}. The expiration time is not set. Use the current token.", nameof(GetTokenInfo));
            tokenInfo = curTokenInfo;
          }
        }
        else
        {
          // With no stored access token, a token is obtained from CommonTokenSource.GetToken. The
          // same path is taken below when AccessInfo is not a DropboxAccessInfo.
          Log.Debug("{0}. Get a token from DorneDex service.", nameof(GetTokenInfo));
          ITokenInfo newInfo = CommonTokenSource.GetToken(Destination.Configuration);
          string secret = string.Empty;
          tokenInfo = new DropboxTokenInfo(newInfo.AccessToken, newInfo.TokenType, string.Empty, secret, newInfo.RefreshToken, newInfo.ExpiresAt);
        }
      }
      else
      {
        Log.Debug("{0}. Get a token from DorneDex service.", nameof(GetTokenInfo));
        ITokenInfo newInfo = CommonTokenSource.GetToken(Destination.Configuration);
        string secret = string.Empty;
        tokenInfo = new DropboxTokenInfo(newInfo.AccessToken, newInfo.TokenType, string.Empty, secret, newInfo.RefreshToken, newInfo.ExpiresAt);
      }

      Log.Debug("{0}. Return: \"{1}\".", nameof(GetTokenInfo), tokenInfo);

      return tokenInfo;
    }
  }
}
