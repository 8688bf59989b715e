using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>A job's settings for a Yandex Disk destination: the folder path under the account's root.</summary>
	public class YDJobDestinationInfo : JobDestinationInfoBase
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
