/*
 * Loads, saves and tests OneDrive backup destinations, and runs the OAuth sign-in and token
 * refresh that supply their credentials. Stored destinations and job links are read from and
 * written to the context database through ContextDatabaseHandler, and XDataSerializer converts the
 * stored strings to and from OneDriveConfiguration, OneDriveAccessInfo and
 * OneDriveJobDestinationInfo. Credentials usually start in GetAuthUrl and ConfirmAuth, or in
 * UpdateTokenInfo for a refresh. They come back as a TokenInfo, which callers pass in again inside
 * a JobDestinationOneDriveInfo to save or test a destination. Each public method logs on entry and
 * exit and catches exceptions, returning them inside a ResponseInfo instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using NLog;
using Tortevik.Net.DorneDex.Service.OAuth2;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.AuthData;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using DorneDex.Destination.Provider.Data;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using IConfiguration = Net.Tortevik.DorneDex.Destination.Core.IConfiguration;
using JobDestinationType = PRINORA.Channel.Contract.DataContract.Destination.JobDestinationType;
using TokenInfo = PRINORA.Channel.Contract.DataContract.Destination.TokenInfo;
using DestinationTokenInfo = Net.Tortevik.DorneDex.Destination.OneDrive.Impl.TokenInfo;
using Net.Tortevik.DorneDex.Context.Context.Data.Validation;
using Net.Tortevik.DorneDex.Destination.OneDrive.Impl.Graph;
using Net.Tortevik.Client.OneDrive.Business.Auth;
using Net.Tortevik.Client.OneDrive.Business.Model;
using Net.Tortevik.DorneDex.Destination.OneDrive.Impl;
using Net.Tortevik.Client.OneDrive;
using Net.Tortevik.Client.OneDrive.Business.Interaction;
using Net.Tortevik.Client.OneDrive.Business.Auth.Graph;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
  public class OneDriveHandler : BaseDestinationHandler
  {
    private const OneDriveServiceType CurrentApiType = OneDriveServiceType.Graph2;

    public OneDriveHandler(Context.ServiceContext serviceContext)
      : base(serviceContext)
    {
    }

    /// <summary>
    /// Builds the client-side view of a stored destination, optionally tied to a job. With asNew
    /// set, DestinationId is left null in the result, so saving that object later makes
    /// DoSaveDestinationSettings allocate a fresh destination id instead of overwriting this one.
    /// </summary>
    public override ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int? jobId, int destinationId, string tag, bool asNew = false)
    {
      Log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\".", nameof(LoadDestinationSettings), jobId, destinationId);

      ResponseInfo<BaseJobDestintionInfo> result;

      try
      {
        using (var contextHandler = new ContextDatabaseHandler(ServiceContext.Handler))
        {
          var destinationDataItem = contextHandler.Destinations.LoadDestinationDataInfo(new DestinationId(destinationId));
          // An unknown destination id is not treated as an error; the caller silently gets the
          // default OneDrive settings instead.
          if (destinationDataItem is null)
          {
            Log.Warn("{0}. Destination not found. Loading default settings... DestinationId: \"{1}\".", nameof(LoadDestinationSettings), destinationId);
            result = LoadDefaultDestinationSettings(jobId, tag);
          }
          else
          {
            var jobDestinationOneDriveInfo = new JobDestinationOneDriveInfo
            {
              JobId = jobId,
              DestinationId = asNew ? (int?)null : destinationId
            };

            using (var dataSerializer = new XDataSerializer())
            {
              // The stored record may deserialize to another destination type; the failed cast
              // leaves null, and the exception thrown below is turned into an error response by
              // the outer catch.
              var oneDriveDestinationInfo = dataSerializer.ReadDestination(destinationDataItem) as OneDriveConfiguration;
              if (oneDriveDestinationInfo is null)
              {
                throw new InvalidOperationException("Can't read the instance of OneDriveConfiguration type.");
              }

              // Token fields are copied only when the access info is the OneDrive kind; if
              // TokenInfo itself is null, the token values become null but the display name and
              // API type are still filled in.
              if (oneDriveDestinationInfo.AccessInfo is OneDriveAccessInfo accessInfo)
              {
                jobDestinationOneDriveInfo.OneDriveAccessInfo = new TokenInfo
                {
                  AccessToken = accessInfo.TokenInfo?.AccessToken,
                  RefreshToken = accessInfo.TokenInfo?.RefreshToken,
                  ExpiresAt = accessInfo.TokenInfo?.ExpiresAt,
                  DislayName = oneDriveDestinationInfo.Name,
                  ApiServiceType = (byte)accessInfo.ApiType
                };
              }

              // With no job there is no job link to read, so the job-level part comes from the
              // built-in defaults.
              if (!jobId.HasValue)
              {
                jobDestinationOneDriveInfo.JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
              }
              else
              {
                var jobDestinationDataInfo = contextHandler.Jobs.LoadJobDestinationDataInfos(new JobId(jobId.Value), new DestinationId(destinationId)).FirstOrDefault();
                // A missing job link is only logged; JobDestinationSettings then keeps whatever
                // the freshly created object holds, and the rest of the result is still returned.
                if (jobDestinationDataInfo is null)
                {
                  Log.Warn("{0}. JobDestination link not found. JobId: \"{1}\" DestinationId: \"{2}\".", nameof(LoadDestinationSettings), jobId, destinationId);
                }
                else
                {
                  var jobDestinationConfiguration = dataSerializer.Load<OneDriveJobDestinationInfo>(jobDestinationDataInfo.Configuration);

                  jobDestinationOneDriveInfo.JobDestinationSettings = new JobDestinationSettings
                  {
                    BackupTypes = jobDestinationConfiguration.BackupTypes.ToDesktopData(),
                    IncKeepInfo = jobDestinationConfiguration.IncKeepInfo.ToDesktopData(),
                    KeepInfo = jobDestinationConfiguration.KeepInfo.ToDesktopData(),
                    GfsKeepInfo = jobDestinationConfiguration.GfsKeepInfo.ToDesktopData(),
                    JobDestinationType = jobDestinationConfiguration.JobDestinationType,
                    Path = jobDestinationConfiguration.Path,
                    ErrorOnFileValidation = jobDestinationConfiguration.VerificationAfterUploading.ErrorOnFileValidation,
                    UseCleanupScanMode = jobDestinationConfiguration.UseCleanupScanMode,
                    SearchInSubfolders = jobDestinationConfiguration.SearchInSubfolders,
                    IsUploadSpeedLimitEnabled = jobDestinationConfiguration.IsUploadSpeedLimitEnabled,
                    MaxUploadSpeedKilobytesPerSecond = jobDestinationConfiguration.MaxUploadSpeedKilobytesPerSecond
                  };
                }
              }
              // Runs after JobDestinationSettings has been filled in, so the check compares the
              // final values against the defaults.
              jobDestinationOneDriveInfo.IsDefaultAdvancedSetting = DefaultOneDriveSetting.IsDefaultSettings(jobDestinationOneDriveInfo);

              result = new ResponseInfo<BaseJobDestintionInfo>(jobDestinationOneDriveInfo);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(LoadDestinationSettings));
        result = new ResponseInfo<BaseJobDestintionInfo>(ex);
      }

      Log.Debug("{0}. Return: \"{1}\".", nameof(LoadDestinationSettings), result);
      return result;
    }

    /// <summary>
    /// Neither jobId nor tag affects the result; both callers get the same default settings object
    /// from DefaultOneDriveSetting.
    /// </summary>
    public override ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int? jobId, string tag)
    {
      Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(LoadDefaultDestinationSettings), jobId);

      ResponseInfo<BaseJobDestintionInfo> result;

      try
      {
        Log.Debug("{0}. Loading the default destination settings...", nameof(LoadDefaultDestinationSettings));
        result = new ResponseInfo<BaseJobDestintionInfo>(DefaultOneDriveSetting.CreateDefaultSettings());
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(LoadDefaultDestinationSettings));
        result = new ResponseInfo<BaseJobDestintionInfo>(ex);
      }

      Log.Debug("{0}. Return: \"{1}\".", nameof(LoadDefaultDestinationSettings), result);
      return result;
    }

    /// <summary>
    /// Writes the destination record and then its link to the job, in that order, inside one
    /// ContextDatabaseHandler. A DTO of another destination type fails the cast below, and the
    /// failure comes back as an error response.
    /// </summary>
    protected override ResponseInfo<JobLinkDestinationShortInfo> DoSaveDestinationSettings(BaseJobDestintionInfo baseJobDestintionInfo)
    {
      Log.Debug("{0}. Begin. BaseJobDestintionInfo: \"{1}\".", nameof(DoSaveDestinationSettings), baseJobDestintionInfo);

      ResponseInfo<JobLinkDestinationShortInfo> result;

      try
      {
        var jobDestinationOneDriveInfo = (JobDestinationOneDriveInfo)baseJobDestintionInfo;

        using (var contextHandler = new ContextDatabaseHandler(ServiceContext.Handler))
        {
          // A new destination gets the next id after the largest stored one: with a maximum
          // LocalId of 7 the id is 8. With no destinations the max is null, null + 1 stays null,
          // and the id falls back to 1.
          var destinationId = jobDestinationOneDriveInfo.DestinationId ?? (contextHandler.Destinations.GetMaxDestinationId()?.LocalId + 1 ?? 1);

          var destinationDataInfo = contextHandler.Destinations.LoadDestinationDataInfo(new DestinationId(destinationId));

          using (var dataSerializer = new XDataSerializer(true))
          {
            // The destination's settings part is always an empty OneDriveConfiguration; everything
            // specific to this destination is stored in AccessInfo.
            var configurationData = dataSerializer.Serialize(new OneDriveConfiguration());

            OneDriveAccessInfo accessInfo;
            // Three cases: a new record takes its access info from the DTO; an existing record
            // with no new token keeps its stored access info; an existing record given a new token
            // is saved under a newly allocated id.
            if (destinationDataInfo is null)
            {
              accessInfo = jobDestinationOneDriveInfo.ToService();
            }
            else
            {
              var currentConfiguration = dataSerializer.Load<OneDriveAccessInfo>(destinationDataInfo.AccessInfo);

              if (jobDestinationOneDriveInfo.OneDriveAccessInfo is null)
              {
                accessInfo = currentConfiguration;
              }
              else
              {
                // For the re-authorized case, the job's link to the old destination is removed so
                // the job ends up linked only to the new record; the old destination record itself
                // is left in place.
                if (jobDestinationOneDriveInfo.DestinationId != null && jobDestinationOneDriveInfo.JobId != null)
                {
                  contextHandler.Jobs.DeleteJobDestination(new JobId(jobDestinationOneDriveInfo.JobId.Value), new DestinationId(jobDestinationOneDriveInfo.DestinationId.Value));
                }
                // destinationDataInfo still points at the old record here, so the new record below
                // inherits its name fallback and gets its version plus one.
                destinationId = (contextHandler.Destinations.GetMaxDestinationId()?.LocalId + 1 ?? 1);
                accessInfo = jobDestinationOneDriveInfo.ToService();
              }
            }

            var accessInfoData = dataSerializer.Serialize(accessInfo);

            var destinationDataInfoNew = new DestinationDataInfo
            {
              AccessInfo = accessInfoData,
              DestinationId = new DestinationId(destinationId),
              DestinationType = (short)global::PRINORA.Channel.Contract.DataContract.Enum.DestinationType.OneDrive,
              DestinationSettings = configurationData,
              DestinationName = jobDestinationOneDriveInfo.OneDriveAccessInfo?.DislayName ?? destinationDataInfo?.DestinationName,
              DestinationVersion = (destinationDataInfo?.DestinationVersion ?? 0) + 1
            };

            // ElementInfo is not set in the initializer above, so it is non-null at the end of
            // this method only if Validate or SaveDestination filled it in.
            DestinationValidator.Validate(destinationDataInfoNew);

            contextHandler.Destinations.SaveDestination(destinationDataInfoNew);


            var jobDestinationConfiguration = dataSerializer.Serialize(jobDestinationOneDriveInfo.ToJobDestinationService());

            // JobId must be set here; a null JobId makes .Value throw, and the catch turns that
            // into an error response.
            contextHandler.Jobs.SaveJobDestination(
              new DestinationId(destinationId),
              new JobId(jobDestinationOneDriveInfo.JobId.Value),
              jobDestinationConfiguration,
              baseJobDestintionInfo.Ord
            );

            // The returned name uses the same fallback as the saved record: the new display name
            // if a token was supplied, otherwise the stored name.
            result = new ResponseInfo<JobLinkDestinationShortInfo>(new JobLinkDestinationShortInfo
            {
              Destination = new DestinationShortInfo
              {
                Name = jobDestinationOneDriveInfo.OneDriveAccessInfo?.DislayName ?? destinationDataInfo?.DestinationName,
                Id = destinationId,
                DestinationType = global::PRINORA.Channel.Contract.DataContract.Enum.DestinationType.OneDrive
              },
              JobDestination = new JobDestinationShortInfo
              {
                Path = jobDestinationOneDriveInfo.JobDestinationSettings.Path,
                IsEmergency = jobDestinationOneDriveInfo.JobDestinationSettings.JobDestinationType == JobDestinationType.Emergency
              }
            });
            if (destinationDataInfoNew.ElementInfo != null)
            {
              result.Value.Destination.ElementInfo = new ElementInfo
              {
                Status = (ElementStatus)destinationDataInfoNew.ElementInfo.Status,
                Message = destinationDataInfoNew.ElementInfo.Message
              };
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(DoSaveDestinationSettings));
        result = new ResponseInfo<JobLinkDestinationShortInfo>(ex);
      }
      Log.Debug("{0}. Return: \"{1}\".", nameof(DoSaveDestinationSettings), result);
      return result;
    }

    /// <summary>
    /// Builds an unsaved, in-memory destination from the DTO and hands it to the base RunTest, so
    /// testing never writes to the database.
    /// </summary>
    protected override ResponseInfo<TestResultInfo> DoTestDestination(BaseJobDestintionInfo jobDestinationInfo, Dictionary<string, string> parameters)
    {
      Log.Debug("{0}. Begin. JobDestinationInfo: \"{1}\".", nameof(DoTestDestination), jobDestinationInfo);

      ResponseInfo<TestResultInfo> result;

      try
      {
        var jobDestinationOneDriveInfo = (JobDestinationOneDriveInfo)jobDestinationInfo;

        IConfiguration configuration;

        using (var dataSerializer = new XDataSerializer())
        {
          string accessData;

          // Without new credentials the test can only use those already stored for an existing
          // destination; an unsaved destination with no token gets null access data and is
          // rejected below.
          if (jobDestinationOneDriveInfo.OneDriveAccessInfo is null)
          {
            if (jobDestinationInfo.DestinationId.HasValue)
            {
              using (var contextHandler = new ContextDatabaseHandler(ServiceContext.Handler))
              {
                accessData = contextHandler.Destinations.LoadDestinationDataInfo(new DestinationId(jobDestinationInfo.DestinationId.Value))?.AccessInfo;
              }
            }
            else
              accessData = null;
          }
          else
          {
            // The client-side TokenInfo has no creation time, so the current local time is used;
            // the token type is fixed to "Bearer".
            var accessInfo = new OneDriveAccessInfo
            {
              TokenInfo = new DestinationTokenInfo
              {
                TokenType = "Bearer",
                AccessToken = jobDestinationOneDriveInfo.OneDriveAccessInfo.AccessToken,
                RefreshToken = jobDestinationOneDriveInfo.OneDriveAccessInfo.RefreshToken,
                ExpiresAt = jobDestinationOneDriveInfo.OneDriveAccessInfo.ExpiresAt,
                CreatedAt = DateTime.Now
              },
              SingleToken = false,
              ApiType = (OneDriveServiceType)jobDestinationOneDriveInfo.OneDriveAccessInfo.ApiServiceType
            };

            accessData = dataSerializer.Serialize(accessInfo);
          }

          if (accessData is null)
          {
            throw new InvalidOperationException("The destination must be authorized.");
          }

          var configurationData = dataSerializer.Serialize(new OneDriveConfiguration());

          var destinationDataInfo = new DestinationDataInfo
          {
            DestinationId = jobDestinationInfo.DestinationId is null ? null : new DestinationId(jobDestinationInfo.DestinationId.Value),
            AccessInfo = accessData,
            DestinationType = (short)global::PRINORA.Channel.Contract.DataContract.Enum.DestinationType.OneDrive,
            DestinationSettings = configurationData,
            DestinationName = string.Format("{0}: {1}", global::PRINORA.Channel.Contract.DataContract.Enum.DestinationType.OneDrive, jobDestinationInfo.JobDestinationSettings.Path)
          };

          // The conversion takes the serializer, so it has to run before the using block disposes
          // it.
          configuration = destinationDataInfo.ToConfiguration(dataSerializer);
        }

        configuration.Name = jobDestinationOneDriveInfo.ConfigurationName ?? configuration.Name;

        result = RunTest(parameters, jobDestinationOneDriveInfo, configuration);
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(DoTestDestination));
        result = new ResponseInfo<TestResultInfo>(ex);
      }

      Log.Debug("{0}. Return: \"{1}\".", nameof(DoTestDestination), result);
      return result;
    }

    /// <summary>
    /// The endpoint is ignored; OneDrive refresh does not depend on it.
    /// </summary>
    public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo, string endpoint)
    {
      return UpdateTokenInfo(tokenInfo);
    }

    /// <summary>
    /// Refreshes the token for the API type given by the caller, then uses the new token to ask the
    /// service for the account name, which becomes the returned display name. A failure in either
    /// call yields an error response.
    /// </summary>
    public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo)
    {
      Log.Debug("{0}. Begin. TokenInfo: \"{1}\".", nameof(UpdateTokenInfo), tokenInfo);

      ResponseInfo<TokenInfo> result;

      try
      {
        var token = new DestinationTokenInfo
        {
          AccessToken = tokenInfo.AccessToken,
          RefreshToken = tokenInfo.RefreshToken,
          ExpiresAt = tokenInfo.ExpiresAt,
          TokenType = "Bearer"
        };
        var newToken = OAuth2LocalHandler.RefreshOneDriveToken(token, (OneDriveServiceType)tokenInfo.ApiServiceType);

        // The authenticator callback ignores its argument and always supplies the freshly
        // refreshed token.
        var userInfoResponse = new OneDriveUserInfoRequest().Execute(new OneDriveClient(new OneDriveAuthenticator(b => newToken)));

        result = new ResponseInfo<TokenInfo>(new TokenInfo
        {
          AccessToken = newToken.AccessToken,
          RefreshToken = newToken.RefreshToken,
          ExpiresAt = newToken.ExpiresAt,
          DislayName = userInfoResponse.Data.Name,

          ApiServiceType = tokenInfo.ApiServiceType
        });
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(UpdateTokenInfo));
        result = new ResponseInfo<TokenInfo>(ex);
      }

      Log.Debug("{0}. Return: \"{1}\".", nameof(UpdateTokenInfo), result);
      return result;
    }

    public override ResponseInfo<string> GetAuthUrl()
    {
      Log.Debug("{0}. Begin.", nameof(GetAuthUrl));

      ResponseInfo<string> result;

      try
      {
        // New sign-ins always use Graph2, whatever type a stored destination has.
        result = new ResponseInfo<string>(GetOneDriveAuthorization(OneDriveServiceType.Graph2)
          .GetAuthorizationUri(string.Empty, OneDriveResponseType.Code)
          .AbsoluteUri);
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(GetAuthUrl));
        result = new ResponseInfo<string>(ex);
      }

      Log.Debug("{0}. Return: \"{1}\".", nameof(GetAuthUrl), result);
      return result;
    }

    /// <summary>
    /// The endpoint is ignored; the OneDrive sign-in URL does not depend on it.
    /// </summary>
    public override ResponseInfo<string> GetAuthUrl(string endPoint)
    {
      return GetAuthUrl();
    }

    /// <summary>
    /// Exchanges an authorization code for Graph2 tokens, then connects once with them to read the
    /// account's display name. Only the code's length is logged, never the code itself.
    /// </summary>
    public override ResponseInfo<TokenInfo> ConfirmAuth(string code)
    {
      Log.Debug("{0}. Begin. Code.Length: \"{1}\".", nameof(ConfirmAuth), code?.Length);

      ResponseInfo<TokenInfo> result;

      try
      {
        var response = GetOneDriveAuthorization(OneDriveServiceType.Graph2)
          .ConfirmAuthorization(code);

        // The exchange reports failure through an Error field rather than an exception; a
        // non-empty Error is rethrown with its description and ends up in the error response.
        if (string.IsNullOrEmpty(response.Data.Error))
        {
          var token = new DestinationTokenInfo
          {
            AccessToken = response.Data.AccessToken,
            CreatedAt = response.Data.CreatedAt,
            ExpiresAt = response.Data.ExpiresAt,
            RefreshToken = response.Data.RefreshToken,
            TokenType = "Bearer"
          };

          var serviceType = OneDriveServiceType.Graph2;

          var accessInfo = new OneDriveAccessInfo(token)
          {
            ApiType = serviceType
          };

          var configuration = new OneDriveConfiguration
          {
            AccessInfo = accessInfo
          };

          // This destination exists only to open a connection and read the display name; the using
          // block disposes it before the method returns.
          using (var destination = new OneDriveDestination(configuration))
          {
            destination.Connection.Open(false, true);

            var fileHandler = new OneDriveGraphFileHandler(destination, OneDriveEditionType.OneDrive);

            var displayName = fileHandler.GetDisplayName();

            result = new ResponseInfo<TokenInfo>(new TokenInfo
            {
              AccessToken = token.AccessToken,
              RefreshToken = token.RefreshToken,
              ExpiresAt = token.ExpiresAt,
              DislayName = displayName,
              ApiServiceType = (byte)serviceType
            });
          }
        }
        else
        {
          throw new InvalidOperationException($"{response.Data.Error}: {response.Data.ErrorDescription}");
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(ConfirmAuth));
        result = new ResponseInfo<TokenInfo>(ex);
      }

      Log.Debug("{0}. Return: \"{1}\".", nameof(ConfirmAuth), result);
      return result;
    }

    /// <summary>
    /// The endpoint is ignored; this overload is the same as ConfirmAuth(code).
    /// </summary>
    public override ResponseInfo<TokenInfo> ConfirmAuth(string code, string endPoint)
    {
      return ConfirmAuth(code);
    }

    /// <summary>
    /// Maps each API type to its authorization implementation, passing all three the same
    /// PrinoraAuthDataOneDrive built for that type. Any value other than the three listed throws
    /// ArgumentOutOfRangeException, which the callers in this class turn into error responses.
    /// </summary>
    public static IOneDriveAuthorization GetOneDriveAuthorization(OneDriveServiceType apiType)
    {
      var authData = new PrinoraAuthDataOneDrive(apiType);

      switch (apiType)
      {
        case OneDriveServiceType.Default:
          {
        return new OneDriveAuthorization(authData);
      }
        case OneDriveServiceType.Graph:
          {
        return new OneDriveGraphAuthorization(authData);
      }
        case OneDriveServiceType.Graph2:
          {
        return new OneDrivePublicGraphAuthorization(authData);
      }
        default:
          {
            throw new ArgumentOutOfRangeException(nameof(GetOneDriveAuthorization), apiType, null);
          }
      }
    }

    /// <summary>
    /// An expression-bodied property, so the logger is looked up through NLog each time it is used
    /// rather than held in a field.
    /// </summary>
    private static Logger Log => LogManager.GetCurrentClassLogger();
  }
}
