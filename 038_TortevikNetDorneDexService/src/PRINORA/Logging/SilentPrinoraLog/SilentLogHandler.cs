/*
 * Reports application and job errors to a remote error service, and keeps the local error records
 * and logging state in step with that service. TraceError truncates the message and turns it into
 * a template. It then hashes the template and the stack trace. Throttling works per stored record,
 * keyed by source, template hash and stack trace hash. The full template and stack trace are sent
 * only for records not yet stored, or when the server asks for them. Server replies update a
 * per-record flag and an installation-wide flag in the PrinoraLogState held by
 * PrinoraLogStateManager. RefreshLogConfiguration writes the interval and active flag to that
 * state, then restarts or stops the log upload schedule and the silent logger. SyncLogRecords
 * pages through stored records and pulls the server's current flags back into them.
 */
using System;
using System.Linq;
using System.Threading;
using NLog;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Parser;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model;
using Net.Tortevik.DorneDex.Web.Client.PrinoraAppError;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.State.States;
using AppVersionDataInfo = Net.Tortevik.DorneDex.Web.Client.AccountContent.AppVersionDataInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging.SilentPrinoraLog
{
  /// <summary>
  /// Holds no state of its own: everything lives in the service context's PrinoraLogStateManager
  /// and the routines database. DefaultIntervalTraceError is counted in seconds, because TraceError
  /// adds the interval to the last send time with AddSeconds.
  /// </summary>
  public static class SilentLogHandler
  {
    #region Const

    /// <summary>
    /// Default interval send the repeat error.
    /// </summary>
    public const int DefaultIntervalTraceError = 10;

    #endregion

    #region Public Methods

    /// <summary>
    /// Fetches the configuration for this agent's GUID from the error service and applies it
    /// through the private overload. Any failure in either step is logged and rethrown to the
    /// caller.
    /// </summary>
    public static void RefreshLogConfiguration(ServiceContext serviceContext)
    {
      Log.Debug("{0}. Begin.", nameof(RefreshLogConfiguration));

      try
      {
        var nlogConfigurationDataInfo = WcfExtensions.UsingF<AppErrorClient, NlogConfigurationDataInfo>(ServiceProvider.CreatePrinoraAppErrorClient,
          client => client.GetLogConfiguration(serviceContext.AgentIdentificator.AgentGuid), true, 3);

        RefreshLogConfiguration(serviceContext, nlogConfigurationDataInfo);
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(RefreshLogConfiguration));
        throw;
      }

      Log.Debug("{0}. Return.", nameof(RefreshLogConfiguration));
    }

    /// <summary>
    /// Trace the job error.
    /// </summary>
    /// <param name="serviceContext">The service context.</param>
    /// <param name="message">The error message.</param>
    /// <param name="stackTrace">The stack trace.</param>
    /// <param name="backupId">The backup identifier.</param>
    public static void TraceJobError(ServiceContext serviceContext, string message, string stackTrace, long backupId)
    {
      Log.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(TraceJobError), backupId);

      try
      {
        var jobOid = GetJobOid(serviceContext, backupId);

        // TraceError catches and logs its own exceptions without rethrowing, so the catch below is
        // reached mainly by failures in GetJobOid.
        TraceError(serviceContext, LogSource.Job, message, stackTrace, jobOid);
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(TraceJobError));
        throw;
      }

      Log.Debug("{0}. Return.", nameof(TraceJobError));
    }

    /// <summary>
    /// Trace the application error.
    /// </summary>
    /// <param name="serviceContext">The service context.</param>
    /// <param name="message">The error message.</param>
    /// <param name="stackTrace">The stack trace.</param>
    public static void TraceAppError(ServiceContext serviceContext, string message, string stackTrace)
    {
      Log.Debug("{0}. Begin.", nameof(TraceAppError));

      try
      {
        // TraceError swallows its own exceptions, so this catch only sees failures raised outside
        // it.
        TraceError(serviceContext, LogSource.Application, message, stackTrace);
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(TraceAppError));
        throw;
      }

      Log.Debug("{0}. Return", nameof(TraceAppError));
    }

    /// <summary>
    /// Synchronizes the log records.
    /// </summary>
    /// <param name="serviceContext">The service context.</param>
    public static void SyncLogRecords(ServiceContext serviceContext)
    {
      // Sends the hashes and flags of stored error reports not synced in the last seven days to
      // the server, one page at a time. It then writes back the server's per-hash logging flags
      // and the installation flag. Unlike the other public methods, it logs exceptions and does
      // not rethrow them.
      Log.Debug("{0}. Begin.", nameof(SyncLogRecords));

      try
      {
        var period = TimeSpan.FromDays(7);
        var stopLastSyncAt = DateTime.UtcNow - period;
        // The request object is reused on every pass of the loop; only StartFromId changes at the
        // bottom, which moves the page forward by up to 32 records.
        var loadErrorReportsRequest = new ErrorReportsRequest
        {
          StopToLastSyncAt = new NullableParameter<DateTime>
          {
            Value = stopLastSyncAt,
            IncludeEmpty = true
          },
          Limit = 32,
          IsLogEnabledField = false
        };
        var rand = new Random();

        // The loop ends only when a page comes back empty or an exception jumps to the catch.
        while (true)
        {
          ErrorReportInfo[] errorReports;

          using (var handler = new RoutinesDatabaseHandler(serviceContext.Handler))
          {
            errorReports = handler.LoadErrorReports(loadErrorReportsRequest);
          }

          if (errorReports.Any() == false)
          {
            break;
          }

          var errorSyncDto = new ErrorSyncDto
          {
            InstallationKey = serviceContext.AgentIdentificator.AgentGuid,
            Errors = errorReports.Select(p => new ErrorHashSyncDto
            {
              IsLogEnabled = p.IsLogEnabled,
              ErrorHash = p.TemplateHash,
              ErrorSource = p.LogSource
            }).ToArray()
          };
          var response = WcfExtensions.UsingF<AppErrorClient, ErrorSyncResponseDto>(ServiceProvider.CreatePrinoraAppErrorClient,
            client => client.SyncErrorState(errorSyncDto), true, 3);

          // The server answers per template hash, so every local record with that hash is updated,
          // across all sources and stack traces. Records that already match are skipped and keep
          // their old LastSyncAt. This is why paging relies on StartFromId and not on LastSyncAt
          // alone.
          foreach (var errorInfo in response.Errors)
          {
            using (var handler = new RoutinesDatabaseHandler(serviceContext.Handler))
            {
              var errorsRequest = new ErrorReportsRequest
              {
                TemplateHash = errorInfo.ErrorHash
              };

              foreach (var errorReport in handler.LoadErrorReports(errorsRequest))
              {
                if (errorReport.IsLogEnabled == errorInfo.IsLogEnabled)
                {
                  continue;
                }

                errorReport.IsLogEnabled = errorInfo.IsLogEnabled;
                errorReport.LastSyncAt = DateTime.UtcNow;

                handler.SaveErrorReport(errorReport);
              }
            }
          }

          // Written after every page, so the installation flag from the last page's response is
          // the one that remains.
          serviceContext.ServiceStates.PrinoraLogStateManager.EditState(state =>
          {
            if (state == null)
            {
              state = new PrinoraLogState();
            }

            state.IsInstallationLogEnabled = response.IsInstallationLogEnabled;

            return state;
          });

          // Pauses between pages for 5000 to 14999 milliseconds, since the upper bound of
          // Random.Next is exclusive.
          Thread.Sleep(rand.Next(5000, 15000));

          // The next page starts from the largest id in this page; for example, ids 40, 41 and 57
          // give StartFromId 57. If no record has an id, DefaultIfEmpty makes the value 0.
          loadErrorReportsRequest.StartFromId = errorReports.Where(p => p.Id.HasValue).Select(p => p.Id.Value).DefaultIfEmpty().Max();
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(SyncLogRecords));
      }

      Log.Debug("{0}. Return.", nameof(SyncLogRecords));
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Captures the previous active flag and upload interval before editing the state, so the new
    /// values can be compared against them. It then saves the new configuration and switches the
    /// upload schedule and silent logger to match.
    /// </summary>
    private static void RefreshLogConfiguration(ServiceContext serviceContext, NlogConfigurationDataInfo data)
    {
      Log.Debug("{0}. Begin.", nameof(RefreshLogConfiguration));

      try
      {
        var prinoraSilentLogger = serviceContext.Loggers.PrinoraSilentLogger;
        var prinoraLogState = serviceContext.ServiceStates.PrinoraLogStateManager.StateObject;
        // int.MinValue when no state exists ensures the interval comparison below differs from any
        // real interval.
        var currentIntervalLogSent = prinoraLogState?.IntervalSendLog ?? int.MinValue;
        var currentActive = prinoraLogState?.Active ?? false;

        Log.Debug("{0}. CurrentActive: \"{1}'; NewActive: \"{2}\".", nameof(RefreshLogConfiguration), currentActive, data.Active);

        serviceContext.ServiceStates.PrinoraLogStateManager.EditState(state =>
        {
          if (state == null)
          {
            // LastUploadLogDate is set only when the state is first created; an existing state
            // keeps its date.
            state = new PrinoraLogState
            {
              LastUploadLogDate = DateTime.UtcNow
            };
          }

          state.IntervalSendLog = data.NlogIntervalUpdate;
          state.Active = data.Active;
          // A null TraceErrorInterval from the server falls back to 10 seconds.
          state.IntervalTraceError = data.TraceErrorInterval.GetValueOrDefault(DefaultIntervalTraceError);

          return state;
        });

        if (data.Active)
        {
          // The upload schedule is stopped and started again only when logging was just switched
          // on or the upload interval changed. Otherwise the running schedule is left alone.
          if (currentActive == false || currentIntervalLogSent != data.NlogIntervalUpdate)
          {
            serviceContext.ScheduleService.UploadLogSourceService.Stop();
            serviceContext.ScheduleService.UploadLogSourceService.Start();
          }

          // The received NLog configuration is activated on every refresh while active, even when
          // the schedule is not restarted.
          prinoraSilentLogger.ActivateConfiguration(data.NlogConfig);
        }
        else
        {
          // Stop is called only when the service is currently scheduled.
          if (serviceContext.ScheduleService.UploadLogSourceService.IsScheduled)
          {
            serviceContext.ScheduleService.UploadLogSourceService.Stop();
          }

          prinoraSilentLogger.Deactivate(true);
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(RefreshLogConfiguration));
        throw;
      }

      Log.Debug("{0}. Return.", nameof(RefreshLogConfiguration));
    }

    /// <summary>
    /// Runs its checks in order: the profile's send setting, then the installation flag, then the
    /// per-record throttle. Only when all pass does it send to the server, save the record and
    /// possibly record that the installation is disabled. Every exception is logged and swallowed,
    /// so callers never see a failure from here.
    /// </summary>
    private static void TraceError(ServiceContext serviceContext, LogSource logSource, string message, string stackTrace, Guid? jobOid = null)
    {
      Log.Debug("{0}. Begin. LogSource: \"{1}\"; MessageLength: \"{2}\"; StackTraceLength: \"{3}\".", nameof(TraceError), logSource, message?.Length, stackTrace?.Length);

      try
      {
        bool isSendErrorReportEnabled;

        using (var handler = new ContextDatabaseHandler(serviceContext.Handler))
        {
          isSendErrorReportEnabled = handler.Profile.LoadSendErrorReportEnabled();
        }

        Log.Debug("{0}. IsSendErrorReportEnabled: \"{1}\".", nameof(TraceError), isSendErrorReportEnabled);

        if (isSendErrorReportEnabled)
        {
          var serviceStateManager = serviceContext.ServiceStates.PrinoraLogStateManager;
          // With no state yet, the installation counts as enabled, so the first errors can still
          // be reported.
          var isInstallationLogEnabled = serviceStateManager.StateObject?.IsInstallationLogEnabled ?? true;

          if (isInstallationLogEnabled)
          {
            var intervalTraceError = serviceStateManager.StateObject?.IntervalTraceError ?? DefaultIntervalTraceError;
            var productVersion = serviceContext.Service.ConfigurationService.GetProductVersion();

            // The message is cut to 1024 characters before the template is built, so the template
            // and its hash come from the truncated text.
            message = message.TruncateString(1024);

            var errorTemplate = ParserHelper.GetErrorTemplate(message);
            var errorTemplateHash = ParserHelper.GetTextHashBase64(errorTemplate);

            // The stack trace is cut to 1024 characters in StringTruncateMode.End before hashing,
            // so its hash matches the stored text that is sent.
            stackTrace = stackTrace.TruncateString(1024, StringTools.StringTruncateMode.End);

            var stackTraceHash = ParserHelper.GetTextHashBase64(stackTrace);

            Log.Trace("{0}. ErrorTemplateHash: \"{1}\"; StackTraceHash: \"{2}\".", nameof(TraceError), errorTemplateHash, stackTraceHash);

            ErrorReportInfo errorReport;

            using (var handler = new RoutinesDatabaseHandler(serviceContext.Handler))
            {
              errorReport = handler.LoadErrorReport(logSource, errorTemplateHash, stackTraceHash);
            }

            var now = DateTime.UtcNow;

            // Sends when no record exists, the record was never sent, or the last send plus the
            // interval is before now. For example, a last send at 12:00:00 with interval 10 allows
            // a new send only after 12:00:10. Otherwise nothing is sent or saved, so repeats
            // inside the window are dropped.
            if (errorReport?.LastSendAt == null || errorReport.LastSendAt.Value.AddSeconds(intervalTraceError) < now)
            {
              if (logSource == LogSource.Application)
              {
                errorReport = TraceAppErrorToServer(serviceContext, logSource, message, stackTrace, errorReport, errorTemplate,
                  errorTemplateHash, stackTraceHash, productVersion, out isInstallationLogEnabled);
              }
              else if (logSource == LogSource.Job)
              {
                // TraceJobError always supplies jobOid, possibly Guid.Empty, so Value is set on
                // this path.
                errorReport = TraceJobErrorToServer(serviceContext, logSource, message, stackTrace, errorReport, errorTemplate,
                  errorTemplateHash, stackTraceHash, productVersion, jobOid.Value, out isInstallationLogEnabled);
              }

              // Both timestamps are set to now, so a freshly reported record falls outside
              // SyncLogRecords' seven-day cutoff until that time has passed.
              errorReport.LastSendAt = now;
              errorReport.LastSyncAt = now;

              using (var handler = new RoutinesDatabaseHandler(serviceContext.Handler))
              {
                handler.SaveErrorReport(errorReport);
              }

              // Only the false case is stored here. Once saved, later TraceError calls stop at the
              // installation check until SyncLogRecords or RefreshLogConfiguration writes a new
              // state value.
              if (isInstallationLogEnabled == false)
              {
                serviceStateManager.EditState(state =>
                {
                  if (state == null)
                  {
                    state = new PrinoraLogState();
                  }

                  state.IsInstallationLogEnabled = false;

                  return state;
                });
              }
            }
          }
          else
          {
            Log.Debug("{0}. Error tracing is disabled for this installation.", nameof(TraceError));
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(TraceError));
      }

      Log.Debug("{0}. Return.", nameof(TraceError));
    }

    /// <summary>
    /// Sends a job error. The template and stack trace text go only when no local record exists;
    /// otherwise just the hashes and the message are sent. If the server answers IsNeedFullInfo, it
    /// sends once more with the full text. It creates a new record when none was stored, copies the
    /// per-record flag into it and returns the installation flag through the out parameter.
    /// </summary>
    private static ErrorReportInfo TraceJobErrorToServer(ServiceContext serviceContext, LogSource logSource, string message, string stackTrace,
      ErrorReportInfo errorReport, string errorTemplate, string errorTemplateHash, string stackTraceHash, ProductVersion productVersion, Guid jobOid, out bool isInstallationLogEnabled)
    {
      var errorDto = new JobErrorDto
      {
        ErrorTemplate = errorReport == null ? errorTemplate : null,
        ErrorTemplateHash = errorTemplateHash,
        StackTrace = errorReport == null ? stackTrace : null,
        StackTraceHash = stackTraceHash,
        ErrorMessage = message,
        InstallationKey = serviceContext.AgentIdentificator.AgentGuid,
        AppVersionDataInfo = new AppVersionDataInfo
        {
          PatchVersion = productVersion.PatchVersion,
          MinorVersion = productVersion.MinorVersion,
          MajorVersion = productVersion.MajorVersion,
          RevisionVersion = productVersion.RevisionVersion
        },
        JobId = jobOid
      };
      var response = WcfExtensions.UsingF<AppErrorClient, TraceJobErrorResponseDto>(ServiceProvider.CreatePrinoraAppErrorClient,
        client => client.TraceJobError(errorDto), true, 3);

      // The second response replaces the first, so its flags are the ones applied below.
      if (response.IsNeedFullInfo)
      {
        errorDto.ErrorTemplate = errorTemplate;
        errorDto.StackTrace = stackTrace;
        response = WcfExtensions.UsingF<AppErrorClient, TraceJobErrorResponseDto>(ServiceProvider.CreatePrinoraAppErrorClient,
          client => client.TraceJobError(errorDto), true, 3);
      }

      // A new record carries only source and hashes; the caller sets LastSendAt and LastSyncAt
      // before saving.
      if (errorReport == null)
      {
        errorReport = new ErrorReportInfo
        {
          LogSource = logSource,
          TemplateHash = errorTemplateHash,
          StackTraceHash = stackTraceHash
        };
      }

      errorReport.IsLogEnabled = response.IsLogEnabled;
      isInstallationLogEnabled = response.IsInstallationLogEnabled;

      return errorReport;
    }

    /// <summary>
    /// Mirrors TraceJobErrorToServer step for step, using AppErrorDto without a job id and the
    /// TraceAppError call.
    /// </summary>
    private static ErrorReportInfo TraceAppErrorToServer(ServiceContext serviceContext, LogSource logSource, string message, string stackTrace,
      ErrorReportInfo errorReport, string errorTemplate, string errorTemplateHash, string stackTraceHash, ProductVersion productVersion, out bool isInstallationLogEnabled)
    {
      var errorDto = new AppErrorDto
      {
        ErrorTemplate = errorReport == null ? errorTemplate : null,
        ErrorTemplateHash = errorTemplateHash,
        StackTrace = errorReport == null ? stackTrace : null,
        StackTraceHash = stackTraceHash,
        ErrorMessage = message,
        InstallationKey = serviceContext.AgentIdentificator.AgentGuid,
        AppVersionDataInfo = new AppVersionDataInfo
        {
          PatchVersion = productVersion.PatchVersion,
          MinorVersion = productVersion.MinorVersion,
          MajorVersion = productVersion.MajorVersion,
          RevisionVersion = productVersion.RevisionVersion
        }
      };
      var response = WcfExtensions.UsingF<AppErrorClient, TraceAppErrorResponseDto>(ServiceProvider.CreatePrinoraAppErrorClient,
        client => client.TraceAppError(errorDto), true, 3);

      if (response.IsNeedFullInfo)
      {
        errorDto.ErrorTemplate = errorTemplate;
        errorDto.StackTrace = stackTrace;
        response = WcfExtensions.UsingF<AppErrorClient, TraceAppErrorResponseDto>(ServiceProvider.CreatePrinoraAppErrorClient,
          client => client.TraceAppError(errorDto), true, 3);
      }

      if (errorReport == null)
      {
        errorReport = new ErrorReportInfo
        {
          LogSource = logSource,
          TemplateHash = errorTemplateHash,
          StackTraceHash = stackTraceHash
        };
      }

      errorReport.IsLogEnabled = response.IsLogEnabled;
      isInstallationLogEnabled = response.IsInstallationLogEnabled;

      return errorReport;
    }

    /// <summary>
    /// Gets the job open identifier.
    /// </summary>
    /// <param name="serviceContext">The service context.</param>
    /// <param name="backupId">The backup identifier.</param>
    private static Guid GetJobOid(ServiceContext serviceContext, long backupId)
    {
      Log.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(GetJobOid), backupId);

      // Guid.Empty is returned in every case where no id is found: the backup is missing, the job
      // is missing, or its Oid is not a valid GUID.
      var errorJobOid = default(Guid);

      using (var handler = new RoutinesDatabaseHandler(serviceContext.Handler))
      {
        var backupInfo = handler.GetBackupItem(backupId);

        if (backupInfo == null)
        {
          Log.Debug("{0}. Backup data not found.", nameof(GetJobOid));
        }
        else
        {
          // The backup row gives the job id, which is then used to read the job's short info from
          // the context database.
          var jobId = new JobId(backupInfo.JobId);
          JobShortInfo jobInfo;

          using (var contextHandler = new ContextDatabaseHandler(serviceContext.Handler))
          {
            jobInfo = contextHandler.Jobs.LoadJobShortInfo(jobId);
          }

          if (jobInfo == null)
          {
            Log.Debug("{0}. Job data not found. JobId: \"{1}\".", nameof(GetJobOid), jobId);
          }
          else if (Guid.TryParse(jobInfo.Oid, out errorJobOid) == false)
          {
            Log.Warn("{0}. Failed to parse the job open id. JobOid: \"{1}\".", nameof(GetJobOid), jobInfo.Oid);

            errorJobOid = default;
          }
        }
      }

      Log.Debug("{0}. Return: \"{1}\".", nameof(GetJobOid), errorJobOid);

      return errorJobOid;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the static logger.
    /// </summary>
    private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

    #endregion
  }
}
