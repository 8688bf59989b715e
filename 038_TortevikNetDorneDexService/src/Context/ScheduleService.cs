/*
 * Lazily creates and caches one instance of each of fourteen services, each built from the
 * ServiceContext passed to the constructor. Every property getter uses double-checked locking on
 * one shared lock object, so concurrent first reads still create at most one instance per service,
 * and later reads skip the lock. The MaintenanceAppDbSourceService getter also subscribes to the
 * context handler's NeedMaintenanse event. That event's handler records in the maintenance state
 * when maintenance of the Routines app database was first requested.
 */
using System;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Job.CleanupCrashedJob;
using Tortevik.Net.DorneDex.Service.MaintenanceAppDb;
using Tortevik.Net.DorneDex.Service.MonitoringDataBase;
using Tortevik.Net.DorneDex.Service.MonitoringDbms;
using Tortevik.Net.DorneDex.Service.MonitoringFolder;
using Tortevik.Net.DorneDex.Service.PRINORA.DownAlerts;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Collector;
using Tortevik.Net.DorneDex.Service.PRINORA.License;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.SilentPrinoraLog;
using Tortevik.Net.DorneDex.Service.PRINORA.Statistic;
using Tortevik.Net.DorneDex.Service.PRINORA.WebLog;
using Tortevik.Net.DorneDex.Service.State.States;

namespace Tortevik.Net.DorneDex.Service.Context
{
  public class ScheduleService
  {
    /// <summary>
    /// The same context object is handed to every service this class creates.
    /// </summary>
    private readonly ServiceContext _serviceContext;

    /// <summary>
    /// Each field stays null until its property is first read. The volatile modifier makes the
    /// unlocked null check in a getter read the latest published reference instead of a cached one.
    /// </summary>
    private volatile MonitoringDataBaseService                 _monitoringDataBaseService;
    private volatile MonitoringFolderService                   _monitoringFolderService;
    private volatile DorneDexMonitoringDbmsService               _monitoringDbmsService;
    private volatile ConfigLogUpdateSourceService              _logConfigUpdateSourceService;
    private volatile SilentUploadLogSourceService              _uploadLogSourceService;
    private          EmailCollectorSourceService               _emailCollectorSourceService;
    private volatile WebLogCollectorService                    _webLogCollectorSerivce;
    private volatile LicenseUpdateService                      _licenseUpdateService;
    private volatile MaintenanceAppDbService                    _maintenanceAppDbSourceService;
    private volatile PrinoraPulseService                           _prinoraPulseService;
    private volatile PrinoraMonitoringDbmsService                  _prinoraSqlDownAlertService;
    private volatile SilentTraceErrorSyncSourceService         _silentTraceErrorSyncSourceService;
    private volatile StatisticAppSourceService                 _statisticService;
    private volatile KeepedFilesCollectSourceService           _keepedFilesCollectSourceService;

    /// <summary>
    /// A single lock guards all fourteen fields, so building one service briefly blocks the
    /// first-time creation of any other.
    /// </summary>
    private readonly object _syncRoot = new();

    public ScheduleService(ServiceContext serviceContext)
    {
      _serviceContext = serviceContext;
      _syncRoot = new();
    }

    public MonitoringDataBaseService MonitoringDataBaseService
    {
      get
      {
        // This check takes no lock: once the instance exists, reads return it without locking.
        if (_monitoringDataBaseService == null)
        {
          lock (_syncRoot)
          {
            // Checked again under the lock because another thread may have created the instance
            // while this one waited; without it, two instances could be built and one lost.
            if (_monitoringDataBaseService == null)
              _monitoringDataBaseService = new MonitoringDataBaseService(_serviceContext);
          }
        }

        // Returns the same instance for the life of this ScheduleService.
        return _monitoringDataBaseService;
      }
    }

    public MonitoringFolderService MonitoringFolderService
    {
      get
      {
        if (_monitoringFolderService == null)
        {
          lock (_syncRoot)
          {
            if (_monitoringFolderService == null)
              _monitoringFolderService = new MonitoringFolderService(_serviceContext);
          }
        }

        return _monitoringFolderService;
      }
    }

    public DorneDexMonitoringDbmsService MonitoringDbmsService
    {
      get
      {
        if (_monitoringDbmsService == null)
        {
          lock (_syncRoot)
          {
            if (_monitoringDbmsService == null)
              _monitoringDbmsService = new DorneDexMonitoringDbmsService(_serviceContext);
          }
        }

        return _monitoringDbmsService;
      }
    }

    public ConfigLogUpdateSourceService LogConfigUpdateSourceService
    {
      get
      {
        if (_logConfigUpdateSourceService == null)
        {
          lock (_syncRoot)
          {
            if (_logConfigUpdateSourceService == null)
              _logConfigUpdateSourceService = new ConfigLogUpdateSourceService(_serviceContext);
          }
        }

        return _logConfigUpdateSourceService;
      }
    }

    public SilentUploadLogSourceService UploadLogSourceService
    {
      get
      {
        if (_uploadLogSourceService == null)
        {
          lock (_syncRoot)
          {
            if (_uploadLogSourceService == null)
              _uploadLogSourceService = new SilentUploadLogSourceService(_serviceContext);
          }
        }

        return _uploadLogSourceService;
      }
    }

    public EmailCollectorSourceService EmailCollectorSourceService
    {
      get
      {
        if (_emailCollectorSourceService == null)
        {
          lock (_syncRoot)
          {
            if (_emailCollectorSourceService == null)
              _emailCollectorSourceService = new EmailCollectorSourceService(_serviceContext);
          }
        }

        return _emailCollectorSourceService;
      }
    }

    public WebLogCollectorService WebLogCollectorSerivce
    {
      get
      {
        if (_webLogCollectorSerivce == null)
        {
          lock (_syncRoot)
          {
            if (_webLogCollectorSerivce == null)
              _webLogCollectorSerivce = new WebLogCollectorService(_serviceContext);
          }
        }

        return _webLogCollectorSerivce;
      }
    }

    public LicenseUpdateService LicenseUpdateService
    {
      get
      {
        if (_licenseUpdateService == null)
        {
          lock (_syncRoot)
          {
            if (_licenseUpdateService == null)
              _licenseUpdateService = new LicenseUpdateService(_serviceContext);
          }
        }

        return _licenseUpdateService;
      }
    }

    /// <summary>
    /// Besides creating the service, this getter wires up the maintenance event, so reading it is
    /// what starts the recording of maintenance requests.
    /// </summary>
    internal MaintenanceAppDbService MaintenanceAppDbSourceService
    {
      get
      {
        if (_maintenanceAppDbSourceService == null)
        {
          lock (_syncRoot)
          {
            if (_maintenanceAppDbSourceService == null)
              _maintenanceAppDbSourceService = new MaintenanceAppDbService(_serviceContext);

            // The subscription sits inside the lock but outside the inner null check, so it runs
            // on any call that found the field null at the outer check. Once the instance exists,
            // later reads do not subscribe again.
            _serviceContext.Handler.NeedMaintenanse += Handler_NeedMaintenanse;
          }
        }

        return _maintenanceAppDbSourceService;
      }
    }

    /// <summary>
    /// Reacts only to requests for the Routines app database; other AppDbType values leave the
    /// state untouched.
    /// </summary>
    private void Handler_NeedMaintenanse(object sender, global::Net.Tortevik.DorneDex.Context.Context.Data.NeedMaitenanseEventArgs e)
    {
      if (e.AppDbType == global::Net.Tortevik.DorneDex.Context.Context.Data.AppDbType.Routines)
      {
        // The lambda given to EditState copes with a null current state by creating a
        // MaintenanceState, and it returns the object to keep.
        _serviceContext.ServiceStates.MaintanenseState.EditState(state =>
        {
          state ??= new MaintenanceState();

          // ??= keeps the earliest request time in UTC. If the date is already set, for example by
          // a request an hour ago, a new request leaves it unchanged.
          state.NeedMaintenanceDate ??= DateTime.UtcNow;

          return state;
        });
      }
    }

    public PrinoraPulseService PrinoraPulseService
    {
      get
      {
        if (_prinoraPulseService == null)
        {
          lock (_syncRoot)
          {
            if (_prinoraPulseService == null)
              _prinoraPulseService = new PrinoraPulseService(_serviceContext);
          }
        }

        return _prinoraPulseService;
      }
    }

    public PrinoraMonitoringDbmsService PrinoraSqlDownAlertService
    {
      get
      {
        if (_prinoraSqlDownAlertService == null)
        {
          lock (_syncRoot)
          {
            if (_prinoraSqlDownAlertService == null)
              _prinoraSqlDownAlertService = new PrinoraMonitoringDbmsService(_serviceContext);
          }
        }

        return _prinoraSqlDownAlertService;
      }
    }

    public SilentTraceErrorSyncSourceService SilentTraceErrorSyncSourceService
    {
      get
      {
        if (_silentTraceErrorSyncSourceService == null)
        {
          lock (_syncRoot)
          {
            if (_silentTraceErrorSyncSourceService == null)
              _silentTraceErrorSyncSourceService = new SilentTraceErrorSyncSourceService(_serviceContext);
          }
        }

        return _silentTraceErrorSyncSourceService;
      }
    }

    public StatisticAppSourceService StatisticAppService
    {
      get
      {
        if (_statisticService == null)
        {
          lock (_syncRoot)
          {
            if (_statisticService == null)
              _statisticService = new StatisticAppSourceService(_serviceContext);
          }
        }

        return _statisticService;
      }
    }

    public KeepedFilesCollectSourceService KeepedFilesCollectSourceService
    {
      get
      {
        if (_keepedFilesCollectSourceService == null)
        {
          lock (_syncRoot)
          {
            if (_keepedFilesCollectSourceService == null)
              _keepedFilesCollectSourceService = new KeepedFilesCollectSourceService(_serviceContext);
          }
        }

        return _keepedFilesCollectSourceService;
      }
    }
  }
}
