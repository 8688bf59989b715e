using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>
	/// Overrides nothing, so the base class's limits apply.
	/// </summary>
	public class YDConfigurationInfo : ConfigurationInfoBase<YDConfiguration>
	{
		public YDConfigurationInfo(YDConfiguration configuration)
			: base(configuration)
		{
		}
	}
}
