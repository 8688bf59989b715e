using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl
{
	public class OneDriveConfigurationInfo : ConfigurationInfoBase<OneDriveConfiguration>
	{
		public OneDriveConfigurationInfo(OneDriveConfiguration configuration)
			: base(configuration)
		{
		}

		/// <summary>The largest file the drive takes (250 GB).</summary>
		protected override long? DoGetMaxFileSize()
		{
			// 250 × 1024³ = 268,435,456,000 bytes.
			return 250L * 1024 * 1024 * 1024;
		}
	}
}
