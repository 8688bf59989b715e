/*
 * Stores the job's destination path as an XML attribute and raises a property-changed notification
 * only when the value actually changes.
 */
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.GoogleDrive.Impl
{
	public class DriveJobDestinationInfo : JobDestinationInfoBase
	{
		private string _path;

		[XmlAttribute("Path")]
		public override string Path
		{
			get { return _path; }
			set
			{
				if(_path != value)
				{
					_path = value;
					RaisePropertyChanged(nameof(Path));
				}
			}
		}
	}
}
