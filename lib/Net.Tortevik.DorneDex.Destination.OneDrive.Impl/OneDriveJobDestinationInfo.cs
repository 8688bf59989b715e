using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl
{
	/// <summary>What a job stores of its personal OneDrive destination: the folder path from the drive's root.</summary>
	public class OneDriveJobDestinationInfo : PathJobDestinationInfoBase
	{
	}
}
