using System;
using System.Xml.Linq;
using JobType = Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType;

namespace Tortevik.Net.DorneDex.Service.Handling.Ext
{
	public static partial class SyncToGlobalDb
	{
		/// <summary>
		/// Reads the job type from a serialized job info (the JobType attribute of its root, by name
		/// or number); a job info without one is a backup job, as JobInfoBase has it. Text that is
		/// not XML throws, so an unreadable job info stops the conversion.
		/// </summary>
		private static XElement ExtractJobInfo(string jobInfo, out JobType jobType)
		{
			if (string.IsNullOrEmpty(jobInfo))
				throw new ArgumentException("The job info is empty.", nameof(jobInfo));

			var root = XDocument.Parse(jobInfo).Root;
			var value = (string)root?.Attribute("JobType");
			jobType = string.IsNullOrEmpty(value) ? JobType.Backup : (JobType)Enum.Parse(typeof(JobType), value, true);
			return root;
		}
	}
}
