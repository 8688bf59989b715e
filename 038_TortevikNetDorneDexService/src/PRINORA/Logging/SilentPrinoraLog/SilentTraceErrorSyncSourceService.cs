/*
 * Runs SilentLogHandler.SyncLogRecords as a scheduled job through BaseServiceSchedule, with a
 * fixed repeat interval of 259200 and a random delay after start.
 */
using System;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.SilentPrinoraLog;
using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging.SilentPrinoraLog
{
  public class SilentTraceErrorSyncSourceService : BaseServiceSchedule
  {
    #region Constructors

    public SilentTraceErrorSyncSourceService(ServiceContext serviceContext) : base(serviceContext)
    {
    }

    #endregion

    #region Protected Overridden Methods

    protected override string ServiceName => "SilentTraceErrorSyncSourceService";

    protected override int RepeatInterval => 259200;

    /// <summary>
    /// A new Random is created on each read, giving a value from 60 to 10799 because the upper
    /// bound is exclusive.
    /// </summary>
    protected override int DeleayAfterStart => new Random().Next(60, 10800);

    #endregion

    #region Public Overridden Methods

    public override void Action()
    {
      // SyncLogRecords logs its own exceptions, so failures do not propagate out of Action.
      SilentLogHandler.SyncLogRecords(ServiceContext);
    }

    #endregion
  }
}
