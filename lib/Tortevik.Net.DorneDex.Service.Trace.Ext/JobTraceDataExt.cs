using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Log.Trace;
using ImportJobRequestDto = Net.Tortevik.DorneDex.Web.Client.JobTrace.ImportJobRequestDto;
using ImportJobResultDto = Net.Tortevik.DorneDex.Web.Client.JobTrace.ImportJobResultDto;

namespace Tortevik.Net.DorneDex.Service.Trace.Ext
{
	/// <summary>
	/// The forms the job trace's data take on the way to and from the web service: a run's upload
	/// package as the XML the service takes, its answer read back, and the job import messages.
	/// </summary>
	internal static class JobTraceDataExt
	{
		/// <summary>
		/// A run's upload package as an XML element (the record as the product's XML serializer writes it).
		/// </summary>
		public static XmlElement ToXmlElement(this JobBackupRecord record)
		{
			var document = new XmlDocument();
			using (var writer = document.CreateNavigator().AppendChild())
			using (var serializer = new XdSerializer(true))
				serializer.WriteXml(writer, record);
			return document.DocumentElement;
		}

		/// <summary>
		/// The web service's answer to an upload package, read from its XML.
		/// </summary>
		public static JobBackupResponse CreateJobBackupResponse(this XmlElement element)
		{
			using (var reader = new XmlNodeReader(element))
				return (JobBackupResponse)new XmlSerializer(typeof(JobBackupResponse)).Deserialize(reader);
		}

		public static ImportJobRequestDto ToWebData(this ImportJobRequest request)
		{
			return new ImportJobRequestDto { JobDataJson = request.JobDataJson };
		}

		public static ImportJobResponse ToServiceData(this ImportJobResultDto result)
		{
			return result == null
				? null
				: new ImportJobResponse { MessageId = result.MessageId, JobId = result.JobId, JobName = result.JobName };
		}
	}
}
