/*
 * Runs a caller's action under the Windows identity configured for a job, looking the identity up
 * in the context database. ImpersonateAsJob first loads the job's short credential info. If that
 * info uses integrated security, it deserializes the stored credential blob through the ExtractExt
 * overloads. Otherwise it falls back to the job's system credentials, which apply only for a
 * custom logon type. When a user name and password are found, the action runs inside an
 * impersonation scope; otherwise it runs under the current identity. All failures are returned
 * through an out parameter rather than thrown.
 */
namespace Net.Tortevik.DorneDex.Context.Context.Ext
{
    using System;
    using global::DorneDex.Destination.Provider.Data;
    using Net.Tortevik.Client.Common.SyncToGlobalDB;
    using Defs.Native;
    using Job.Core;
    using Job.Core.Ext;
    using NLog;
    using Data;
    using Log.ClientContent;
    using LogOnType = Job.Business.Common.Job.LogOnType;

    public static partial class JobHelper
    {
        /// <summary>
        /// Returns true only when the action ran to completion. Then exception is null. A null
        /// jobId returns false with a null exception, and the action never runs. Any thrown
        /// exception returns false and is handed back through exception.
        /// </summary>
        public static bool ImpersonateAsJob(this ContextHandler contextHandler, int? jobId, Action action, out Exception exception)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(ImpersonateAsJob), jobId);

            bool result;

            string userDomain = null;
            string userName = null;
            string userPassword = null;

            if (!jobId.HasValue)
            {
                Log.Debug("{0}. Job id is null.", nameof(ImpersonateAsJob));
                exception = default;
                result = false;
            }
            else
            {
                try
                {
                    JobId id = new JobId(jobId.Value);

                    Log.Trace("{0}. JobId: \"{1}\".", nameof(ImpersonateAsJob), id);

                    JobCredentialsShortInfo jobCredentialsInfo;

                    // Each lookup opens its own database handler and disposes it before the next
                    // step.
                    using (var contextDatabaseHandler = new ContextDatabaseHandler(contextHandler))
                    {
                        jobCredentialsInfo = contextDatabaseHandler.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest {JobId = id});
                    }

                    bool isOsAuthenticationJobCredentials;

                    // Missing credential info is treated as non-integrated, so the system
                    // credentials are tried instead.
                    if (jobCredentialsInfo == null)
                    {
                        isOsAuthenticationJobCredentials = false;
                        Log.Trace("{0}. JobCredentialsInfo of the job is null. IsIntegratedSecurity: \"{1}\".", nameof(ImpersonateAsJob), isOsAuthenticationJobCredentials);
                    }
                    else
                    {
                        isOsAuthenticationJobCredentials = jobCredentialsInfo.IsIntegratedSecurity;
                        Log.Trace("{0}. JobCredentialsInfo: \"{1}\"; IsIntegratedSecurity: \"{2}\".", nameof(ImpersonateAsJob), jobCredentialsInfo, isOsAuthenticationJobCredentials);

                        if (isOsAuthenticationJobCredentials)
                        {
                            jobCredentialsInfo.ExtractExt(out var jobCredentials);
                            Log.Trace("{0}. Job credentials extracted. JobCredentials: \"{1}\".", nameof(ImpersonateAsJob), jobCredentials);

                            // An empty stored blob yields null. The names then stay null, and the
                            // system credentials are not consulted, because the integrated flag is
                            // already true. The action runs without impersonation.
                            if (jobCredentials != null)
                            {
                                userDomain = jobCredentials.Domain;
                                userName = jobCredentials.UserName;
                                userPassword = jobCredentials.Password;
                            }
                        }
                    }

                    if (!isOsAuthenticationJobCredentials)
                    {
                        SystemCredentials systemCredentials;

                        using (var contextDatabaseHandler = new ContextDatabaseHandler(contextHandler))
                        {
                            systemCredentials = contextDatabaseHandler.Jobs
                                .LoadJobSysCredentials(id);
                        }

                        Log.Trace("{0}. SystemCredentials: \"{1}\".", nameof(ImpersonateAsJob), systemCredentials);

                        if (systemCredentials != null &&
                            systemCredentials.LogOnType == LogOnType.Custom)
                        {
                            userDomain = systemCredentials.Domain;
                            userName = systemCredentials.UserName;
                            userPassword = systemCredentials.Password;
                        }
                    }

                    // Only the password length is logged, never its value.
                    Log.Trace("{0}. UserDomain: \"{1}\"; UserName: \"{2}\"; UserPassword.Length: \"{3}\".", nameof(ImpersonateAsJob), userDomain, userName, userPassword?.Length);

                    // A null using resource is allowed. Impersonation needs both a non-empty user
                    // name and a non-empty password, while the domain may be null. Disposing the
                    // facade after the action ends the scope, even if the action throws.
                    using (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(userPassword) ? null : new WindowsImpersonationContextFacade(userDomain, userName, userPassword))
                    {
                        action();
                    }

                    exception = null;
                    result = true;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    result = false;
                }
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(ImpersonateAsJob), result);

            return result;
        }

        /// <summary>
        /// The logger is fetched through LogManager on every access rather than cached.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Creates a serializer just for this call and disposes it once the blob has been loaded.
        /// </summary>
        public static void ExtractExt(this JobCredentialsShortInfo jobCredentialsInfo, out JobCredentials jobCredentials)
        {
            using (XDataSerializer serializer = new XDataSerializer(true))
            {
                jobCredentialsInfo.ExtractExt(out jobCredentials, serializer);
            }
        }

        /// <summary>
        /// A null or empty blob gives null without touching the serializer. The info object itself
        /// must not be null, since it is dereferenced.
        /// </summary>
        public static void ExtractExt(this JobCredentialsShortInfo jobCredentialsInfo, out JobCredentials jobCredentials, XDataSerializer serializer)
        {
            jobCredentials = string.IsNullOrEmpty(jobCredentialsInfo.JobCredentials) ? (JobCredentials) null : serializer.Load<JobCredentials>(jobCredentialsInfo.JobCredentials);
        }
    }
}
