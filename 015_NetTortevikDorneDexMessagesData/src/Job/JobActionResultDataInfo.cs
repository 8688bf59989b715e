/*
 * Extends DataActionResult with a JobShortDataInfo, serialized under the name JobInfo.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;

namespace Net.Tortevik.DorneDex.Messages.Data.Job
{
	public class JobActionResultDataInfo : DataActionResult
	{
		[DataMember]
		public JobShortDataInfo JobInfo { get; set; }
	}
}
