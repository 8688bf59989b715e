/*
 * Immutable description of one meta file at a destination: its file name, meta file type, and the
 * object and job it belongs to.
 */
namespace Net.Tortevik.DorneDex.Job.Core.Destination
{
	public class DestinationMetaFileInfo
	{
		public DestinationMetaFileInfo( string fileName, MetaFileType metaFileType, string objectName, string jobId )
		{
			FileName = fileName;
			MetaFileType = metaFileType;
			// Null object names and job ids become empty strings, while FileName is stored exactly
			// as passed.
			ObjectName = objectName ?? string.Empty;
			JobId = jobId ?? string.Empty;
		}

		public string FileName { get; }

		public MetaFileType MetaFileType { get; }

		public string ObjectName { get; }

		public string JobId { get; }
	}
}
