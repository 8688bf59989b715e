using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Messages.Data.Job.Email;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.Gmail.oauth;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.oauth;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.Notification;
using NLog;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.Notification;
using PRINORA.Channel.Contract.OperationContract;
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceEmailType = Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
	public partial class DesktopAppService : IDesktopAppService
	{
		/// <summary>
		/// Cancels only SQL restore processes for this backup object, whether they are still
		/// preparing or already restoring. It returns true even when no process matched, so a
		/// caller cannot use the result to tell whether anything was running.
		/// </summary>
		public ResponseInfo<bool> CancelRestore(long backupObjectId)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. BackupObjectId: \"{1}\"", "CancelRestore", backupObjectId);
			ResponseInfo<bool> responseInfo;
			try
			{
				// All three conditions must hold. Other process types, and other actions on the
				// same backup object, are left running.
				ServiceProcess.CloseProcesses((ICommandProcess x) => x.ProcessType == ProcessType.JobRestoreSql2 && (x.ProcessAction == ProcessAction.JobRestore || x.ProcessAction == ProcessAction.JobRestorePreparing) && x.BackupObjectId == backupObjectId);
				responseInfo = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				log.Error(ex, "CancelRestore");
				responseInfo = new ResponseInfo<bool>(ex);
			}
			log.Debug("{0}. Return: \"{1}\"", "CancelRestore", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Builds each destination's full settings through the handler for its stored type. An
		/// empty store gives a successful, empty array.
		/// </summary>
		public ResponseInfo<BaseJobDestintionInfo[]> GetAllDestinations()
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin.", "GetAllDestinations");
			ResponseInfo<BaseJobDestintionInfo[]> responseInfo = new ResponseInfo<BaseJobDestintionInfo[]>();
			List<BaseJobDestintionInfo> list = new List<BaseJobDestintionInfo>();
			try
			{
				DestinationDataInfo[] array;
				// The database handler is disposed once the list is loaded. The per-destination
				// handlers below run without holding it open.
				using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					array = contextDatabaseHandler.Jobs.LoadAllDestination();
				}
				foreach (DestinationDataInfo destinationDataInfo in array)
				{
					// The stored integer is cast straight to DestinationType, so a value with no
					// handler fails in CreateInstanse and is caught below.
					ResponseInfo<BaseJobDestintionInfo> responseInfo2 = BaseDestinationHandler.CreateInstanse((DestinationType)destinationDataInfo.DestinationType, ServiceContext).LoadDestinationSettings(null, destinationDataInfo.DestinationId.LocalId);
					// The first failure stops the loop and sets the error. Value is still assigned
					// afterwards, so the response carries the error together with the destinations
					// gathered before it. For example, if the third of five fails, the response
					// holds two destinations and the error.
					if (!responseInfo2.IsSuccess)
					{
						responseInfo.SetError(responseInfo2.Error.Message);
						break;
					}
					list.Add(responseInfo2.Value);
				}
				responseInfo.Value = list.ToArray();
			}
			catch (Exception ex)
			{
				log.Error(ex, "GetAllDestinations");
				responseInfo.SetError(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "GetAllDestinations", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Removes only the link between the job and the destination. The destination record itself
		/// is not deleted here.
		/// </summary>
		public ResponseInfo<bool> DeleteJobDestination(int jobId, int destinationId)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\".", "DeleteJobDestination", jobId, destinationId);
			ResponseInfo<bool> responseInfo;
			try
			{
				using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					contextDatabaseHandler.Jobs.DeleteJobDestination(new JobId(jobId), new DestinationId(destinationId));
				}
				responseInfo = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				log.Error(ex, "DeleteJobDestination");
				responseInfo = new ResponseInfo<bool>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "DeleteJobDestination", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// The tag is passed through unchanged to the type-specific handler, which decides what it
		/// means.
		/// </summary>
		public ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int jobId, DestinationType destinationType, string tag)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationType: \"{2}\"; Tag: \"{3}\".", "LoadDefaultDestinationSettings", jobId, destinationType, tag);
			ResponseInfo<BaseJobDestintionInfo> responseInfo;
			try
			{
				responseInfo = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).LoadDefaultDestinationSettings(jobId, tag);
			}
			catch (Exception ex)
			{
				log.Error(ex, "LoadDefaultDestinationSettings");
				responseInfo = new ResponseInfo<BaseJobDestintionInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "LoadDefaultDestinationSettings", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// For a differential job, every other destination linked to that job is unlinked, and its
		/// record is deleted where possible, before the new settings are saved. This leaves the job
		/// with the single destination being saved. When JobId is null, nothing is pruned and the
		/// settings are saved as they are.
		/// </summary>
		public ResponseInfo<JobLinkDestinationShortInfo> SaveDestinationSettings(DestinationType destinationType, BaseJobDestintionInfo jobDestintionInfo)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. DestinationType: \"{1}\"; JobDestintionInfo: \"{2}\".", "SaveDestinationSettings", destinationType, jobDestintionInfo);
			ResponseInfo<JobLinkDestinationShortInfo> responseInfo;
			try
			{
				int? jobId = jobDestintionInfo.JobId;
				JobId jobKey = ((!jobId.HasValue) ? null : new JobId(jobId.Value));
				using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					// A null JobId means the settings are not tied to a job yet, so there are no
					// existing links to prune.
					if (!jobDestintionInfo.JobId.HasValue)
					{
						log.Debug("{0}. JobId is null.", "SaveDestinationSettings");
					}
					else
					{
						JobDataInfo jobDataInfo = contextDatabaseHandler.Jobs.LoadJobDataInfo(jobKey);
						if (jobDataInfo.JobType == JobType.Differential)
						{
							// The destination being saved is excluded by its local id, so it is
							// never removed by its own save.
							foreach (DestinationDataInfo item in jobDataInfo.Destinations.Where((DestinationDataInfo x1) => x1.DestinationId.LocalId != jobDestintionInfo.DestinationId))
							{
								log.Trace("{0}. Delete the job destination settings. JobId: \"{1}\"; DestinationId: \"{2}\".", "SaveDestinationSettings", jobKey, item.DestinationId);
								// The job link is removed before the record is deleted, so the
								// record is no longer referenced by this job when its deletion is
								// attempted.
								contextDatabaseHandler.Jobs.DeleteJobDestination(jobKey, item.DestinationId);
								log.Trace("{0}. Try to delete the destination. DestinationId: \"{1}\".", "SaveDestinationSettings", item.DestinationId);
								// A failure to delete the record is only logged as a warning. The
								// link is already gone, and the save still goes ahead.
								try
								{
									contextDatabaseHandler.Destinations.DeleteDestination(item.DestinationId.LocalId);
									jobDestintionInfo.DestinationId = null;
								}
								catch (Exception ex)
								{
									log.Warn(ex, "{0}. Can't delete the destination settings. DestinationId: \"{1}\"", "SaveDestinationSettings", item.DestinationId);
								}
							}
						}
					}
				}
				// This runs after the database handler above has been disposed. The type-specific
				// handler does its own persistence.
				responseInfo = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).SaveDestinationSettings(jobDestintionInfo);
			}
			catch (Exception ex2)
			{
				log.Error(ex2, "SaveDestinationSettings");
				responseInfo = new ResponseInfo<JobLinkDestinationShortInfo>(ex2);
			}
			log.Debug("{0}. Return: \"{1}\".", "SaveDestinationSettings", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Only token lengths and the expiry are logged, so token values never reach the log.
		/// </summary>
		public ResponseInfo<TokenInfo> UpdateTokenInfo(DestinationType destinationType, TokenInfo tokenInfo)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. AccessTokenLength: \"{1}\"; RefreshTokenLength: \"{2}\"; ExpiresAt: \"{3}\".", "UpdateTokenInfo", tokenInfo.AccessToken?.Length, tokenInfo.RefreshToken?.Length, tokenInfo.ExpiresAt);
			ResponseInfo<TokenInfo> responseInfo;
			try
			{
				responseInfo = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).UpdateTokenInfo(tokenInfo);
			}
			catch (Exception ex)
			{
				log.Error(ex, "UpdateTokenInfo");
				responseInfo = new ResponseInfo<TokenInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "UpdateTokenInfo", responseInfo);
			return responseInfo;
		}

		public ResponseInfo<TestResultInfo> TestDestination(DestinationType destinationType, BaseJobDestintionInfo jobDestintionInfo, Dictionary<string, string> parameters)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. DestinationType: \"{1}\"; JobDestintionInfo: \"{2}\".", "TestDestination", destinationType, jobDestintionInfo);
			ResponseInfo<TestResultInfo> responseInfo;
			try
			{
				responseInfo = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).TestDestination(jobDestintionInfo, parameters);
			}
			catch (Exception ex)
			{
				log.Error(ex, "TestDestination");
				responseInfo = new ResponseInfo<TestResultInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "TestDestination", responseInfo);
			return responseInfo;
		}

		public ResponseInfo<string> GetAuthUrl(DestinationType destinationType, string endPoint)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. DestintationType: \"{1}\"; EndPoint: \"{2}\".", "GetAuthUrl", destinationType, endPoint);
			ResponseInfo<string> responseInfo;
			try
			{
				responseInfo = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).GetAuthUrl(endPoint);
			}
			catch (Exception ex)
			{
				log.Error(ex, "GetAuthUrl");
				responseInfo = new ResponseInfo<string>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "GetAuthUrl", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Only Gmail is supported. Any other type throws, and the catch returns that exception as
		/// an error response instead of letting it escape.
		/// </summary>
		public ResponseInfo<string> GetEmailOauthUrl(EmailType emailType)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. EmailType: \"{1}\".", "GetEmailOauthUrl", emailType);
			ResponseInfo<string> responseInfo;
			try
			{
				// Converts between the contract and service enums by numeric value, so both must
				// keep matching numbers for Gmail.
				ServiceEmailType serviceEmailType = (ServiceEmailType)emailType;
				switch (serviceEmailType)
				{
				case ServiceEmailType.Gmail:
				{
					IEmailOauthHandler emailOauthHandler = EmailOauthHandlerFactory.CreateHandler(serviceEmailType);
					GmailOauthAuthData authData = new GmailOauthAuthData();
					responseInfo = new ResponseInfo<string>(emailOauthHandler.GetAuthorizationUrl(authData));
					break;
				}
				default:
					throw new InvalidOperationException(string.Format("Unsupported email type for OAuth: {0}", emailType));
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, "GetEmailOauthUrl");
				responseInfo = new ResponseInfo<string>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "GetEmailOauthUrl", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// The authorization code is exchanged for tokens first. The new access token is then used
		/// to look up the account address, which is returned with the tokens. Only the length of
		/// the code is logged.
		/// </summary>
		public ResponseInfo<EmailOauthInfo> ConfirmEmailAuthorization(EmailType emailType, string code)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. EmailType: \"{1}\"; CodeLength: \"{2}\".", "ConfirmEmailAuthorization", emailType, code?.Length);
			ResponseInfo<EmailOauthInfo> responseInfo;
			try
			{
				ServiceEmailType serviceEmailType = (ServiceEmailType)emailType;
				switch (serviceEmailType)
				{
				case ServiceEmailType.Gmail:
				{
					IEmailOauthHandler emailOauthHandler = EmailOauthHandlerFactory.CreateHandler(serviceEmailType);
					GmailOauthAuthData authData = new GmailOauthAuthData();
					// If the exchange throws, the address lookup is skipped and the whole call
					// returns the error.
					EmailOauthTokenInfo emailOauthTokenInfo = emailOauthHandler.ExchangeCodeForTokens(authData, code);
					string userEmail = emailOauthHandler.GetUserEmail(emailOauthTokenInfo.AccessToken);
					responseInfo = new ResponseInfo<EmailOauthInfo>(new EmailOauthInfo
					{
						AccessToken = emailOauthTokenInfo.AccessToken,
						RefreshToken = emailOauthTokenInfo.RefreshToken,
						ExpiresAt = emailOauthTokenInfo.ExpiresAt,
						AccountEmail = userEmail
					});
					break;
				}
				default:
					throw new InvalidOperationException(string.Format("Unsupported email type for OAuth: {0}", emailType));
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, "ConfirmEmailAuthorization");
				responseInfo = new ResponseInfo<EmailOauthInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "ConfirmEmailAuthorization", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// The endpoint is passed on with the code so the handler can complete the exchange for the
		/// same endpoint used when the sign-in URL was built.
		/// </summary>
		public ResponseInfo<TokenInfo> ConfirmAuthorization(DestinationType destinationType, string code, string endPoint)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. DestinationType: \"{1}\" CodeLength: \"{2}\"; EndPoint: \"{3}\".", "ConfirmAuthorization", destinationType, code?.Length, endPoint);
			ResponseInfo<TokenInfo> responseInfo;
			try
			{
				responseInfo = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).ConfirmAuth(code, endPoint);
			}
			catch (Exception ex)
			{
				log.Error(ex, "ConfirmAuthorization");
				responseInfo = new ResponseInfo<TokenInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "ConfirmAuthorization", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// The stored channel is converted to its desktop contract type before it is returned.
		/// </summary>
		public ResponseInfo<BaseNotificationChannelInfo> LoadNotificationChannelSettings(int notificationChannelId)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin.  NotificationChannelId: \"{1}\".", "LoadNotificationChannelSettings", notificationChannelId);
			ResponseInfo<BaseNotificationChannelInfo> responseInfo;
			try
			{
				using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					responseInfo = new ResponseInfo<BaseNotificationChannelInfo>(Convectors.ToDesktopData(contextDatabaseHandler.Jobs.LoadNotificationChannelDataInfo(notificationChannelId)));
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, "LoadNotificationChannelSettings");
				responseInfo = new ResponseInfo<BaseNotificationChannelInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "LoadNotificationChannelSettings", responseInfo);
			return responseInfo;
		}

		public ResponseInfo<BaseNotificationChannelInfo> LoadDefaultNotificationChannelSettings(NotificationChannelType notificationChannelType)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. NotificationChannelType: \"{1}\".", "LoadDefaultNotificationChannelSettings", notificationChannelType);
			ResponseInfo<BaseNotificationChannelInfo> responseInfo;
			try
			{
				responseInfo = new ResponseInfo<BaseNotificationChannelInfo>(NotificationHandler.LoadDefaultNotificationChannelSettings(ServiceContext, notificationChannelType));
			}
			catch (Exception ex)
			{
				log.Error(ex, "LoadDefaultNotificationChannelSettings");
				responseInfo = new ResponseInfo<BaseNotificationChannelInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "LoadDefaultNotificationChannelSettings", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Success only means that SendTest did not throw. Any exception from sending becomes the
		/// error response.
		/// </summary>
		public ResponseInfo<bool> TestNotificationChannelSettings(BaseNotificationChannelInfo baseNotificationChannelInfo)
		{
			NLog.Logger log = Log;
			// Only the runtime type is logged, so channel settings such as credentials stay out of
			// the log.
			log.Debug("{0}. Begin. NotificationChannelType: \"{1}\".", "TestNotificationChannelSettings", baseNotificationChannelInfo.GetType());
			ResponseInfo<bool> result;
			try
			{
				NotificationHandler.SendTest(baseNotificationChannelInfo.ToServiceData());
				result = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				log.Error(ex, "TestNotificationChannelSettings");
				result = new ResponseInfo<bool>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "TestNotificationChannelSettings", result);
			return result;
		}

		/// <summary>
		/// The channel is saved first so that its id is available for the job link. The id is
		/// returned whether or not a link was made.
		/// </summary>
		public ResponseInfo<int> SaveNotificationChannelSettings(JobNotificationChannelInfo jobNotificationChannelInfo, BaseNotificationChannelInfo baseNotificationChannelInfo)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. NotificationChannelType: \"{1}\";.", "SaveNotificationChannelSettings", baseNotificationChannelInfo.GetType());
			ResponseInfo<int> responseInfo;
			try
			{
				global::Net.Tortevik.DorneDex.Log.Notification.NotificationChannelDataInfo data = baseNotificationChannelInfo.ToServiceData();
				int num;
				using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					num = contextDatabaseHandler.Jobs.SaveNotificationChannel(data);
					// A missing JobId, or one of zero or less, saves the channel alone without
					// linking it to any job.
					if (jobNotificationChannelInfo.JobId.HasValue && jobNotificationChannelInfo.JobId.Value > 0)
					{
						string settingsString = jobNotificationChannelInfo.ToJobNotificationSettingsString();
						contextDatabaseHandler.Jobs.SaveJobNotificationChannel(num, new JobId(jobNotificationChannelInfo.JobId.Value), settingsString);
					}
				}
				responseInfo = new ResponseInfo<int>(num);
			}
			catch (Exception ex)
			{
				log.Error(ex, "SaveNotificationChannelSettings");
				responseInfo = new ResponseInfo<int>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "SaveNotificationChannelSettings", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Removes only the job's link to the channel. The channel record itself is left in place.
		/// </summary>
		public ResponseInfo<bool> DeleteJobNotificationChannel(int jobId, int notificationChannelId)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. JobId: \"{1}\"; NotificationChannelId: \"{2}\".", "DeleteJobNotificationChannel", jobId, notificationChannelId);
			ResponseInfo<bool> responseInfo;
			try
			{
				using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					contextDatabaseHandler.Jobs.DeleteJobNotificationChannel(new JobId(jobId), notificationChannelId);
					responseInfo = new ResponseInfo<bool>(true);
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, "DeleteJobNotificationChannel");
				responseInfo = new ResponseInfo<bool>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "DeleteJobNotificationChannel", responseInfo);
			return responseInfo;
		}
	}
}
