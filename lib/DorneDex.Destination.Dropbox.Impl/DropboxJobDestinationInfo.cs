using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.Dropbox.Impl
{
	/// <summary>What a job stores of its Dropbox destination: the folder path under the app's folder.</summary>
	public class DropboxJobDestinationInfo : PathJobDestinationInfoBase
	{
	}
}
