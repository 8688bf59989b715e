/*
 * Bundles a job with product info and the job's credentials for code that runs the job.
 * Credentials are read once, in the constructor. The temp folder is worked out again on every
 * read. Cancel only stores a close code for other code to act on.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Base;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class JobContext : IJobContext
    {
        public JobContext(IJob job, ProductInfo productInfo)
        {
            Job = job;
            ProductInfo = productInfo;

            // Captured once here, so later changes to the job's info do not change these
            // credentials.
            UserCredentials = job.JobInfo.GetJobCredentials();
        }

        public IJob Job { get; }

        public string TempFolder
        {
            get
            {
                IJobInfo jobInfo = this.Job.JobInfo;

                string tempFolder = jobInfo?.TempFolder ?? string.Empty;

                // The fallback is used only when JobInfo exists but its folder is empty. With no
                // JobInfo the result stays an empty string.
                if (jobInfo != null && string.IsNullOrEmpty(tempFolder))
                {
                    tempFolder = JobBase.SelectWorkingFolders(jobInfo, ProductInfo).GetTempFolder();
                }

                return tempFolder;
            }
        }

        public ProductInfo ProductInfo { get; }

        public void Cancel(Log.Core.ProcessCloseCode code)
        {
            // Each call overwrites the previous code.
            ProcessCloseCode = code;
        }

        /// <summary>
        /// Stays null until Cancel is called.
        /// </summary>
        public Log.Core.ProcessCloseCode? ProcessCloseCode { get; private set; }

        public UserCredentials UserCredentials { get; }
    }
}
