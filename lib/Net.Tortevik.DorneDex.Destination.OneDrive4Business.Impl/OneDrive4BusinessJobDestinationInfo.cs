using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl
{
	/// <summary>What a job stores of its business OneDrive destination: the folder path from the drive's root.</summary>
	public class OneDrive4BusinessJobDestinationInfo : PathJobDestinationInfoBase
	{
	}
}
