using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>
	/// The Box configuration info; it adds nothing to its base.
	/// </summary>
	public class BoxConfigurationInfo : ConfigurationInfoBase<BoxConfiguration>
	{
		public BoxConfigurationInfo(BoxConfiguration configuration)
			: base(configuration)
		{
		}
	}
}
