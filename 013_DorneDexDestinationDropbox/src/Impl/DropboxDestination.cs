/*
 * Dropbox destination. Its name comes from the localized string resources, and it supplies the
 * Dropbox connection, file handler and test objects, each created around this destination. The
 * configuration it receives is passed on to the base class.
 */
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.Dropbox.Impl
{
  public class DropboxDestination : DestinationBase
  {
    public DropboxDestination(IConfiguration configuration)
      : base(configuration)
    {
    }

    public override string Name => Strings.Wc_DropboxDestinationName;

    protected override IConnection DoCreateConnection()
    {
      return new DropboxConnection(this);
    }

    protected override IFileHandler DoCreateFileHandler()
    {
      return new DropboxFileHandler(this);
    }

    protected override ITest DoCreateTest()
    {
      return new DropboxTest(this);
    }
  }
}
