using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl
{
	/// <summary>What a job stores of its personal OneDrive destination: the folder path from the drive's root.</summary>
	public class OneDriveJobDestinationInfo : JobDestinationInfoBase
	{
		private string _path;

		[XmlAttribute("Path")]
		public override string Path
		{
			get => _path;
			set
			{
				if (_path != value)
				{
					_path = value;
					RaisePropertyChanged(nameof(Path));
				}
			}
		}
	}
}
