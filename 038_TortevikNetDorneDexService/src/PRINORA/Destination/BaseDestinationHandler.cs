/*
 * Provides the shared base for per-destination-type handlers: a factory picks the concrete
 * subclass for a DestinationType, and callers then load, save or test settings and run token and
 * auth flows through abstract members that each subclass fills in. Saving passes straight to the
 * subclass hook. Testing first works out which account to run under from the job's stored
 * credentials, then calls the subclass's DoTestDestination inside that account's context.
 * Subclasses can hand their test to RunTest, which wraps a destination configuration in a
 * throwaway one-destination job so the destination's own test has a job context.
 */
using System;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Context.Context.Ext;
using NLog;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using System.Collections.ObjectModel;
using Net.Tortevik.DorneDex.Context.Context.Data;
using JobHelper = Net.Tortevik.DorneDex.Context.Context.Ext.JobHelper;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
	public abstract class BaseDestinationHandler
	{
		/// <summary>
		/// Never null: the constructor rejects a null context, and every database lookup in
		/// TestDestination is built from its Handler.
		/// </summary>
		public ServiceContext ServiceContext { get; }

		public abstract ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings (int? jobId, int destinationId, string tag, bool asNew = false);

		public abstract ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings (int? jobId, string tag);

		public ResponseInfo<JobLinkDestinationShortInfo> SaveDestinationSettings(BaseJobDestintionInfo jobDestintionInfo)
		{
			return DoSaveDestinationSettings (jobDestintionInfo);
		}

		/// <summary>
		/// Test failures are not thrown. Any exception from the credential lookup or the subclass
		/// test is logged and returned as a ResponseInfo built from that exception. A null
		/// jobDestinationInfo or a null JobId skips the credential lookup, so the test runs under
		/// the current process account.
		/// </summary>
		public ResponseInfo<TestResultInfo> TestDestination(BaseJobDestintionInfo jobDestinationInfo, System.Collections.Generic.Dictionary<string, string> parameters)
		{
			Logger.Debug ("{0}. Begin. JobDestinationInfo: \"{1}\".", nameof (TestDestination), jobDestinationInfo);

			ResponseInfo<TestResultInfo> res;

			try
			{
				var jobId = jobDestinationInfo?.JobId;

				string userDomain = null;
				string userName = null;
				string userPassword = null;

				if (!jobId.HasValue)
				{
					Logger.Debug ("{0}. Job id is null.", nameof (TestDestination));
				}
				else
				{
					var jobIdObj = new JobId (jobId.Value);
					Logger.Debug ("{0}. JobId: \"{1}\".", nameof (TestDestination), jobIdObj);

					JobCredentialsShortInfo jobCredentialsInfo;

					// Each lookup opens its own database handler and disposes it before the next
					// step runs.
					using (var contextDatabaseHandler = new ContextDatabaseHandler (ServiceContext.Handler))
					{
						jobCredentialsInfo = contextDatabaseHandler.ClientContent.LoadJobCredentialsInfo (new JobCredentialsRequest
							{
								JobId = jobIdObj,
							});
					}

					bool isIntegratedSecurity;

					// A missing credentials record counts as non-integrated, so the
					// system-credentials fallback below still runs for this job.
					if (jobCredentialsInfo == null)
					{
						isIntegratedSecurity = false;
						Logger.Debug ("{0}. JobCredentialsInfo of the job is null. IsIntegratedSecurity: \"{1}\".", 
							nameof (TestDestination), isIntegratedSecurity);
					}
					else
					{
						isIntegratedSecurity = jobCredentialsInfo.IsIntegratedSecurity;

						Logger.Debug ("{0}. JobCredentialsInfo: \"{1}\"; IsIntegratedSecurity: \"{2}\".", nameof (TestDestination), 
							jobCredentialsInfo, isIntegratedSecurity);

						if (isIntegratedSecurity)
						{
							JobHelper.ExtractExt (jobCredentialsInfo, out var jobCredentials);

							Logger.Debug ("{0}. Job credentials extracted. JobCredentials: \"{1}\".", nameof (TestDestination), jobCredentials);

							// If extraction gives no credentials, the three values stay null and
							// no account switch happens, because the fallback below is skipped
							// when integrated security is on.
							if (jobCredentials != null)
							{
								userDomain = jobCredentials.Domain;
								userName = jobCredentials.UserName;
								userPassword = jobCredentials.Password;
							}
						}
					}


					// The job's system credentials are used only when their LogOnType is Custom;
					// any other logon type, or no record, leaves all three values null.
					if (!isIntegratedSecurity)
					{
						global::Net.Tortevik.DorneDex.Job.Core.SystemCredentials systemCredentials;

						using (var contextDatabaseHandler = new ContextDatabaseHandler (ServiceContext.Handler))
						{
							systemCredentials = contextDatabaseHandler.Jobs.LoadJobSysCredentials (jobIdObj);
						}

						Logger.Debug ("{0}. SystemCredentials: \"{1}\".", nameof (TestDestination), systemCredentials);

						if (systemCredentials != null && systemCredentials.LogOnType == LogOnType.Custom)
						{
							userDomain = systemCredentials.Domain;
							userName = systemCredentials.UserName;
							userPassword = systemCredentials.Password;
						}
					}
				}

				// Only the password length is logged, never its value.
				Logger.Trace ("{0}. UserDomain: \"{1}\"; UserName: \"{2}\"; UserPassword.Length: \"{3}\".", nameof (TestDestination), userDomain, userName, userPassword?.Length);

				// A using over null is legal and disposes nothing. The facade is created only when
				// both user name and password are non-empty; for example, a user name with an
				// empty password runs the test without it. The domain may still be null.
				using (string.IsNullOrEmpty (userName) || string.IsNullOrEmpty (userPassword) ? null : new WindowsImpersonationContextFacade (userDomain, userName, userPassword))
				{
					res = DoTestDestination (jobDestinationInfo, parameters);
				}
			}
			catch (Exception exception)
			{
				Logger.Error (exception, nameof (TestDestination));

				res = new ResponseInfo<TestResultInfo> (exception);
			}

			Logger.Debug ("{0}. Return: \"{1}\".", nameof (TestDestination), res);

			return res;
		}

		/// <summary>
		/// Hook behind SaveDestinationSettings; the base adds no logging or error handling around
		/// it.
		/// </summary>
		protected abstract ResponseInfo<JobLinkDestinationShortInfo> DoSaveDestinationSettings (BaseJobDestintionInfo jobDestintionInfo);

		/// <summary>
		/// Hook behind TestDestination, called inside the chosen account context; exceptions it
		/// throws are turned into an error response by the caller.
		/// </summary>
		protected abstract ResponseInfo<TestResultInfo> DoTestDestination (BaseJobDestintionInfo jobDestinationInfo, System.Collections.Generic.Dictionary<string, string> parameters);

		protected BaseDestinationHandler(ServiceContext serviceContext)
		{
			ServiceContext = serviceContext ?? throw new ArgumentNullException (nameof (serviceContext));
		}

		/// <summary>
		/// Maps each supported DestinationType to its handler subclass and passes the service
		/// context on. Any other value throws InvalidOperationException instead of returning null.
		/// </summary>
		public static BaseDestinationHandler CreateInstanse(DestinationType destinationType, ServiceContext serviceContext)
		{
			BaseDestinationHandler baseDestinationHandler;

			switch (destinationType)
			{
				case DestinationType.AmazonS3:
					baseDestinationHandler = new AmazonS3Handler (serviceContext);
					break;
				case DestinationType.Dropbox:
					baseDestinationHandler = new DropboxHandler (serviceContext);
					break;
				case DestinationType.Folder:
					baseDestinationHandler = new FolderHandler (serviceContext);
					break;
				case DestinationType.Ftp:
					baseDestinationHandler = new FtpHandler (serviceContext);
					break;
				case DestinationType.GoogleDrive:
					baseDestinationHandler = new GoogleDriveHandler (serviceContext);
					break;
				case DestinationType.OneDrive:
					baseDestinationHandler = new OneDriveHandler (serviceContext);
					break;
                    case DestinationType.OneDrive4Business:
                        baseDestinationHandler = new OneDrive4BusinessHandler(serviceContext);
                        break;
                case DestinationType.AzureStorage:
					baseDestinationHandler = new AzureHandler (serviceContext);
					break;
				case DestinationType.Box:
					baseDestinationHandler = new BoxHandler (serviceContext);
					break;
				case DestinationType.BackBlaze:
					baseDestinationHandler = new BackBlazeHandler (serviceContext);
					break;
				case DestinationType.YandexDisk:
					baseDestinationHandler = new YandexDiskHandler (serviceContext);
					break;
				case DestinationType.S3Compatible:
					baseDestinationHandler = new S3CompatibleHandler(serviceContext);
					break;
				default:
					throw new InvalidOperationException (string.Format ("Not supported {0}.", destinationType));
			}

			return baseDestinationHandler;
		}

		/// <summary>
		/// Builds a JobInfo whose only destination carries destinationConfig and wraps it in a
		/// SqlJob, so the destination test receives a JobContext without a saved job.
		/// </summary>
		protected static ResponseInfo<TestResultInfo> RunTest(System.Collections.Generic.Dictionary<string, string> parameters, BaseJobDestintionInfo dstInfo, IConfiguration destinationConfig)
		{
			var jobInfo = new JobInfo ()
			{
				Destinations = new ObservableCollection<JobDestinationData> ()
				{
					new JobDestinationData ()
					{
						Configuration = destinationConfig
					}
				}
			};

			var job = new SqlJob (jobInfo);

			// The caller's dictionary is copied, so the "path" added below never changes it; a
			// null argument becomes an empty dictionary.
			var testParameters = parameters == null ?
				new System.Collections.Generic.Dictionary<string, string> () : 
				new System.Collections.Generic.Dictionary<string, string> (parameters);

			// A caller-supplied "path" wins; only when it is absent is the stored settings path
			// used, which then needs dstInfo and its JobDestinationSettings to be set.
			if (!testParameters.ContainsKey ("path"))
			{
				testParameters["path"] = dstInfo.JobDestinationSettings.Path;
			}			

			global::Net.Tortevik.DorneDex.Destination.Core.TestResult testResult;

			// The destination is disposed as soon as its test finishes, before the result is
			// converted.
			using (var destination = destinationConfig.CreateDestination ())
			{
				testResult = destination.Test.Run (testParameters, job.JobContext);
			}

			return new ResponseInfo<TestResultInfo> (testResult.ToTestResultInfo ());
		}

		/// <summary>
		/// Resolves the logger on every access rather than caching it in a field.
		/// </summary>
		static NLog.Logger Logger
		{
			get
			{
				return LogManager.GetCurrentClassLogger ();
			}
		}

		public abstract ResponseInfo<TokenInfo> UpdateTokenInfo (TokenInfo tokenInfo);

		public abstract ResponseInfo<TokenInfo> UpdateTokenInfo (TokenInfo tokenInfo, string endPoint);

		public abstract ResponseInfo<string> GetAuthUrl();

		public abstract ResponseInfo<string> GetAuthUrl(string endPoint);

		public abstract ResponseInfo<TokenInfo> ConfirmAuth (string code);

		public abstract ResponseInfo<TokenInfo> ConfirmAuth(string code, string endPoint);
	}
}
