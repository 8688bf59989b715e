/*
 * Configuration for a Dropbox destination. It reports destination type id 4 and holds a
 * DropboxAccessInfo that is created on first read. It also serves as the factory for the matching
 * configuration info, destination, presenter and blank configuration, each built around this
 * object.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.Dropbox.Impl
{
  public class DropboxConfiguration : ConfigurationBase
  {
    private readonly object _syncRoot;

    public DropboxConfiguration()
    {
      _syncRoot = new object();
    }

    
    public override short DestinationTypeId => 0X4;

    private volatile IDestinationAccessInfo _accessInfo;

    public override IDestinationAccessInfo AccessInfo
    {
      get
      {
        // Uses the same double-checked creation as DropboxAccessInfo.TokenInfo, so the getter
        // never returns null; if null is assigned, the next read makes a fresh DropboxAccessInfo.
        if (_accessInfo == null)
        {
          lock (_syncRoot)
          {
            if (_accessInfo == null)
            {
              _accessInfo = new DropboxAccessInfo();
            }
          }
        }

        return _accessInfo;
      }
      set
      {
        // A value is stored and announced only if it is a different reference, so assigning the
        // current object raises no PropertyChanged.
        if (!ReferenceEquals(_accessInfo, value))
        {
          _accessInfo = value;
          RaisePropertyChanged("AccessInfo");
        }
      }
    }

    protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo()
    {
      return new DropboxConfigurationInfo(this);
    }

    protected override IDestination DoCreateDestination()
    {
      return new DropboxDestination(this);
    }

    protected override IConfiguration DoCreateInstance()
    {
      return new DropboxConfiguration();
    }

    protected override void DoCopyTo(IConfiguration value)
    {
    }

    protected override IConfigurationPresenter DoCreateConfigurationPresenter()
    {
      return new DropboxConfigurationPresenter(this);
    }
  }
}
