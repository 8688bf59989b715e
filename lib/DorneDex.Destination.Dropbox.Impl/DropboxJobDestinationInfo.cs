using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.Dropbox.Impl
{
	/// <summary>What a job stores of its Dropbox destination: the folder path under the app's folder.</summary>
	public class DropboxJobDestinationInfo : JobDestinationInfoBase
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
