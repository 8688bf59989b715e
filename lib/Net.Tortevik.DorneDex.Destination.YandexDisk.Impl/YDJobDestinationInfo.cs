using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>A job's settings for a Yandex Disk destination: the folder path under the account's root.</summary>
	public class YDJobDestinationInfo : PathJobDestinationInfoBase
	{
	}
}
