using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>A job's settings for a Box destination: the folder path under the account's root.</summary>
	public class BoxJobDestinationInfo : PathJobDestinationInfoBase
	{
	}
}
