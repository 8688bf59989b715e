/*
 * Reports limits for a Dropbox configuration: the largest allowed file is 350 × 1024³ =
 * 375,809,638,400 bytes.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.Dropbox.Impl
{
  public class DropboxConfigurationInfo : ConfigurationInfoBase<DropboxConfiguration>
  {
    public DropboxConfigurationInfo(DropboxConfiguration configuration)
      : base(configuration)
    {
    }

    protected override long? DoGetMaxFileSize()
    {
      return 350L * 1024 * 1024 * 1024;
    }
  }
}
