using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Destination.Core
{
	/// <summary>
	/// Job settings of a destination that keeps only a folder path (the "Path" attribute), as the
	/// cloud destinations (Box, Dropbox, OneDrive, OneDrive for Business, Yandex Disk) do.
	/// </summary>
	public abstract class PathJobDestinationInfoBase : JobDestinationInfoBase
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
