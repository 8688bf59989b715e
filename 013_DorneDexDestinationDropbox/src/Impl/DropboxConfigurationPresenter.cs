/*
 * Builds user-facing names for a Dropbox configuration. The configuration name is the Dropbox
 * account's display name, fetched synchronously with the stored access token, or empty when no
 * token is set. Display names for a job destination join the configuration name, the application's
 * name and the job path; without a job or path, the plain configuration name is used.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Tools;
using Dropbox.Api;
using AppDataFactory = DorneDex.Destination.Dropbox.Business.AppDataFactory;

namespace DorneDex.Destination.Dropbox.Impl
{
    public class DropboxConfigurationPresenter : ConfigurationPresenterBase
    {
    /// <summary>
    /// Placeholders: 0 is the configuration name, 1 the application name, 2 the job path and 3 the
    /// path separator; with name "Home", application "X", path "a/b" and separator '/', the result
    /// is "Home:Apps/X/a/b".
    /// </summary>
    private const string DisplayNameFormat = "{0}:Apps{3}{1}{3}{2}";

    public DropboxConfigurationPresenter(IConfiguration configuration)
      : base(configuration)
    {
    }

    protected override string DoCreateName()
    {
      DropboxAccessInfo accessInfo = (Configuration as DropboxConfiguration).AccessInfo as DropboxAccessInfo;
      DropboxTokenInfo t = accessInfo.TokenInfo;
      string displayNameString;
      if (t.IsSet)
      {
        displayNameString = RequestName(t.AccessToken);
      }
      else
      {
        displayNameString = string.Empty;
      }

      return displayNameString;
    }

    public static string RequestName(string accessToken)
    {
      string displayName;
          using (var dbx = new DropboxClient(accessToken))
          {

                Task<global::Dropbox.Api.Users.FullAccount> account = dbx.Users.GetCurrentAccountAsync();
                // Blocks until the account request finishes; if the request fails, Wait throws an
                // AggregateException and no name is returned.
                account.Wait();
                displayName = account?.Result?.Name.DisplayName ?? string.Empty;
          }
            return displayName;
    }



    protected override string DoGetDisplayName(IJobDestinationInfo jobDestinationInfo)
    {
        string displayNameString;
      DropboxConfiguration configuration = Configuration as DropboxConfiguration;

      if (jobDestinationInfo == null)
      {
        displayNameString = configuration.Name;
      }
      else
      {
        DropboxJobDestinationInfo dropboxJobDestinationInfo = jobDestinationInfo as DropboxJobDestinationInfo;
        string path = dropboxJobDestinationInfo.Path;
        if (string.IsNullOrEmpty(path))
        {
          displayNameString = configuration.Name;
        }
        else
        {
          // Leading separators are stripped because the format already puts a separator before the
          // path, so none is doubled.
          path = path.TrimStart(DropboxFileHandler.PathSeparators);
          ApplicationType applicationType = ApplicationType.DorneDex;
          displayNameString = string.Format(DisplayNameFormat, configuration.Name, AppDataFactory.CreateIntstanse(applicationType).AppName, path, DropboxFileHandler.PathSeparators[0]);
        }
      }

      return displayNameString;
    }

  }
}
