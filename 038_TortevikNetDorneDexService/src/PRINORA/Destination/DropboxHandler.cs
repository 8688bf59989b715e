/*
 * Implements the Dropbox kind of backup destination on top of BaseDestinationHandler: it loads,
 * saves and tests destination records and their links to jobs, and it drives the OAuth steps that
 * produce a token. Destination records in the context database hold serialized access info,
 * meaning the token, plus a serialized DropboxConfiguration. Each job–destination link holds its
 * own serialized per-job settings. Every public and override method follows the same shape: it
 * logs on entry, does its work inside a try, turns any exception into an error ResponseInfo
 * instead of rethrowing, and logs the result. Tokens from ConfirmAuth or UpdateTokenInfo come back
 * to this class in a JobDestinationDropboxInfo, where DoSaveDestinationSettings or
 * DoTestDestination use them.
 */
namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
	using global::Net.Tortevik.Client.Common.SyncToGlobalDB;
	using global::Net.Tortevik.DorneDex.Context.Context;
	using global::Net.Tortevik.DorneDex.Context.Context.Data;
	using global::Net.Tortevik.DorneDex.Destination.Core;
	using global::Net.Tortevik.DorneDex.Job.Ext;
	using global::Net.Tortevik.DorneDex.Messages.Data.Destination;
	using global::Net.Tortevik.DorneDex.Messages.Data.Job;
	using global::Net.Tortevik.DorneDex.Tools;
	using global::PRINORA.Channel.Contract.DataContract;
	using global::PRINORA.Channel.Contract.DataContract.Destination;
	using global::PRINORA.Channel.Contract.DataContract.Destination.Dropbox;
	using global::PRINORA.Channel.Contract.DataContract.Enum;
	using global::PRINORA.Channel.Contract.DataContract.JobInfo.Email;
	using global::DorneDex.Destination.Dropbox.Business;
	using global::DorneDex.Destination.Dropbox.Impl;
	using global::DorneDex.Destination.Provider.Data;
	using Tortevik.Net.DorneDex.Service.Context;
	using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;
	using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
	using Tortevik.Net.DorneDex.Service.PRINORA.ext;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DestinationDataInfo = global::Net.Tortevik.DorneDex.Messages.Data.Destination.DestinationDataInfo;

	public class DropboxHandler : BaseDestinationHandler
	{
		/// <summary>
		/// Each read calls GetCurrentClassLogger again instead of caching the logger in a field, so
		/// each method copies it into a local once at its start.
		/// </summary>
		private static NLog.Logger Log
		{
			get
			{
				return NLog.LogManager.GetCurrentClassLogger();
			}
		}

		// ******************************************************************

		public DropboxHandler(ServiceContext serviceContext)
			: base(serviceContext)
		{
		}

		// ******************************************************************

		public override ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int? jobId, int destinationId, string tag, bool asNew = false)
		{
			var log = DropboxHandler.Log;
			log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\"; Tag: \"{3}\"; AsNew: \"{4}\".", "LoadDestinationSettings", jobId, destinationId, tag, asNew);
			var result = default(ResponseInfo<BaseJobDestintionInfo>);
			try
			{
				// The database handler is disposed when the using block ends, so every lookup that
				// needs it must happen inside this block.
				using (var db = new ContextDatabaseHandler(this.ServiceContext.Handler))
				{
					var id = new DestinationId(destinationId);
					var destinationDataInfo = db.Destinations.LoadDestinationDataInfo(id);
					// An unknown destinationId is not an error here; the caller gets the same
					// defaults as LoadDefaultDestinationSettings, with jobId and tag passed along.
					if (destinationDataInfo == null)
					{
						log.Warn("{0}. Destination not found. Loading default settings... DestinationId: \"{1}\".", "LoadDestinationSettings", destinationId);
						result = this.LoadDefaultDestinationSettings(jobId, tag);
					}
					else
					{
						// With asNew set, DestinationId stays null even though the stored
						// destination was read. A later DoSaveDestinationSettings with this object
						// then allocates a fresh id instead of updating the record it was copied
						// from.
						var dropboxJobDestinationInfo = new JobDestinationDropboxInfo
						{
							JobId = jobId,
							DestinationId = ((!asNew) ? new int?(destinationId) : default(int?))
						};
						var dropboxJobDestinationInfo2 = dropboxJobDestinationInfo;
						using (var xDataSerializer = new XDataSerializer(true))
						{
							var dropboxConfiguration = xDataSerializer.ReadDestination(destinationDataInfo) as DropboxConfiguration;
							// The `as` cast yields null when the stored data is some other
							// destination type; the exception is caught below and returned as an
							// error response.
							if (dropboxConfiguration == null)
							{
								throw new InvalidOperationException("Can't read the instance of DropboxConfiguration type.");
							}
							var dropboxAccessInfo = dropboxConfiguration.AccessInfo as DropboxAccessInfo;
							// If the stored access info is not a DropboxAccessInfo, Token stays
							// unset. The copy below maps the service-side DisplayName onto the
							// contract's DislayName property.
							if (dropboxAccessInfo != null)
							{
								dropboxJobDestinationInfo2.Token = new global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo
								{
									AccessToken = dropboxAccessInfo.TokenInfo.AccessToken,
									RefreshToken = dropboxAccessInfo.TokenInfo.RefreshToken,
									ExpiresAt = dropboxAccessInfo.TokenInfo.ExpiresAt,
									DislayName = dropboxAccessInfo.TokenInfo.DisplayName
								};
							}
							// Without a job there is no link to read, so the per-job part is
							// filled from the shared defaults.
							if (!jobId.HasValue)
							{
								dropboxJobDestinationInfo2.JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
							}
							else
							{
								// Only the first link between this job and this destination is
								// used. When none exists, only a warning is logged and
								// JobDestinationSettings is not assigned.
								var jobDestinationDataInfo = db.Jobs.LoadJobDestinationDataInfos(new JobId(jobId.Value), id).FirstOrDefault<JobDestinationDataInfo>();
								if (jobDestinationDataInfo == null)
								{
									log.Warn("{0}. JobDestination link not found. JobId: \"{1}\" DestinationId: \"{2}\".", "LoadDestinationSettings", jobId, destinationId);
								}
								else
								{
									// The link's stored configuration is converted field by field
									// into the contract form. Keep-rules and backup types go
									// through ToDesktopData; scalar options are copied as they
									// are.
									var jobDestinationConfiguration = xDataSerializer.Load<DropboxJobDestinationInfo>(jobDestinationDataInfo.Configuration);
									dropboxJobDestinationInfo2.JobDestinationSettings = new JobDestinationSettings
									{
										BackupTypes = jobDestinationConfiguration.BackupTypes.ToDesktopData(),
										IncKeepInfo = jobDestinationConfiguration.IncKeepInfo.ToDesktopData(),
										KeepInfo = jobDestinationConfiguration.KeepInfo.ToDesktopData(),
										GfsKeepInfo = jobDestinationConfiguration.GfsKeepInfo.ToDesktopData(),
										JobDestinationType = jobDestinationConfiguration.JobDestinationType,
										Path = jobDestinationConfiguration.Path,
										ErrorOnFileValidation = jobDestinationConfiguration.VerificationAfterUploading.ErrorOnFileValidation,
										UseCleanupScanMode = jobDestinationConfiguration.UseCleanupScanMode,
										SearchInSubfolders = jobDestinationConfiguration.SearchInSubfolders,
										IsUploadSpeedLimitEnabled = jobDestinationConfiguration.IsUploadSpeedLimitEnabled,
										MaxUploadSpeedKilobytesPerSecond = jobDestinationConfiguration.MaxUploadSpeedKilobytesPerSecond
									};
								}
							}
							// This check runs after the token and settings are filled in, so the
							// default comparison sees the finished object.
							dropboxJobDestinationInfo2.IsDefaultAdvancedSetting = DefaultDropboxSetting.IsDefaultSettings(dropboxJobDestinationInfo2);
							result = new ResponseInfo<BaseJobDestintionInfo>(dropboxJobDestinationInfo2);
						}
					}
				}
			}
			catch (Exception obj)
			{
				log.Error(obj, "LoadDestinationSettings");
				result = new ResponseInfo<BaseJobDestintionInfo>(obj);
			}
			log.Debug<string, ResponseInfo<BaseJobDestintionInfo>>("{0}. Return: \"{1}\".", "LoadDestinationSettings", result);
			return result;
		}

		// ******************************************************************

		public override ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int? jobId, string tag)
		{
			var log = DropboxHandler.Log;
			log.Debug("{0}. Begin. JobId: \"{1}\"; Tag: \"{2}\".", "LoadDefaultDestinationSettings", jobId, tag);
			var result = default(ResponseInfo<BaseJobDestintionInfo>);
			try
			{
				log.Debug("{0}. Loading the default destination settings...", "LoadDefaultDestinationSettings");
				// The object built by CreateDefaultSettings is upcast and wrapped as a successful
				// response; jobId and tag only appear in the log.
				result = new ResponseInfo<BaseJobDestintionInfo>((BaseJobDestintionInfo)DefaultDropboxSetting.CreateDefaultSettings());
			}
			catch (Exception obj)
			{
				log.Error(obj, "LoadDefaultDestinationSettings");
				result = new ResponseInfo<BaseJobDestintionInfo>(obj);
			}
			log.Debug<string, ResponseInfo<BaseJobDestintionInfo>>("{0}. Return: \"{1}\".", "LoadDefaultDestinationSettings", result);
			return result;
		}

		// ******************************************************************

		protected override ResponseInfo<JobLinkDestinationShortInfo> DoSaveDestinationSettings(BaseJobDestintionInfo jobDestintionInfo)
		{
			var log = DropboxHandler.Log;
			log.Debug("{0}. Begin. BaseJobDestintionInfo: \"{1}\".", "DoSaveDestinationSettings", jobDestintionInfo);
			var result = default(ResponseInfo<JobLinkDestinationShortInfo>);
			try
			{
				// The cast throws InvalidCastException for any other destination kind, and the
				// catch below returns it as an error response.
				var dropboxJobDestinationInfo = (JobDestinationDropboxInfo)jobDestintionInfo;
				using (var db = new ContextDatabaseHandler(this.ServiceContext.Handler))
				{
					// The id comes from the input when present, otherwise it is the highest stored
					// LocalId plus one. For example, with a maximum LocalId of 7 a new destination
					// gets 8; with no destinations at all it gets 1.
					int destinationId = dropboxJobDestinationInfo.DestinationId ?? ((db.Destinations.GetMaxDestinationId() == null) ? 1 : (db.Destinations.GetMaxDestinationId().LocalId + 1));
					var destinationDataInfo = db.Destinations.LoadDestinationDataInfo(new DestinationId(destinationId));
					using (var xDataSerializer = new XDataSerializer(true))
					{
						// Destination settings are always written as a freshly constructed
						// DropboxConfiguration, whatever the input carries.
						var accessInfoData = xDataSerializer.Serialize(new DropboxConfiguration(), (string)null);
						string value;
						if (destinationDataInfo != null)
						{
							// For an existing record the stored access info is kept unless the
							// input brings a token.
							var dropboxAccessInfo = xDataSerializer.Load<DropboxAccessInfo>(destinationDataInfo.AccessInfo);
							if (dropboxJobDestinationInfo.Token != null)
							{
								// When a token is supplied for an existing destination, the old
								// job link is removed and a new id is taken. For example, job 5
								// linked to destination 3 with maximum LocalId 7 loses that link,
								// and the record is saved as destination 8 linked to job 5.
								// Destination 3 itself is not deleted here.
								if (dropboxJobDestinationInfo.DestinationId.HasValue && dropboxJobDestinationInfo.JobId.HasValue)
								{
									db.Jobs.DeleteJobDestination(new JobId(dropboxJobDestinationInfo.JobId.Value), new DestinationId(dropboxJobDestinationInfo.DestinationId.Value));
								}
								destinationId = db.Destinations.GetMaxDestinationId().LocalId + 1;
								dropboxAccessInfo = dropboxJobDestinationInfo.ToService();
							}
							value = xDataSerializer.Serialize(dropboxAccessInfo, (string)null);
						}
						else
						{
							// A destination that does not exist yet takes its access info entirely
							// from the input via ToService.
							value = xDataSerializer.Serialize(dropboxJobDestinationInfo.ToService(), (string)null);
						}
						var destinationDataInfo2 = new global::Net.Tortevik.DorneDex.Messages.Data.Destination.DestinationDataInfo
						{
							AccessInfo = value,
							DestinationId = new DestinationId(destinationId),
							DestinationType = 4,
							DestinationSettings = accessInfoData,
							DestinationName = (dropboxJobDestinationInfo.Token?.DislayName ?? destinationDataInfo?.DestinationName),
							DestinationVersion = (destinationDataInfo?.DestinationVersion + 1 ?? 1)
						};
						// The destination record is written before the link, so the link always
						// points at a saved id.
						db.Destinations.SaveDestination(destinationDataInfo2);
						var jobDestinationData = xDataSerializer.Serialize(dropboxJobDestinationInfo.ToJobDestinationService(), (string)null);
						// JobId.Value throws when the input has no job id, after the destination
						// record has already been saved. The exception becomes an error response.
						db.Jobs.SaveJobDestination(new DestinationId(destinationId), new JobId(jobDestintionInfo.JobId.Value), jobDestinationData, jobDestintionInfo.Ord);
						// The reply repeats the id and name that were just saved. IsEmergency is
						// true only for the Emergency job destination type.
						result = new ResponseInfo<JobLinkDestinationShortInfo>(new JobLinkDestinationShortInfo
						{
							Destination = new DestinationShortInfo
							{
								DestinationType = global::PRINORA.Channel.Contract.DataContract.Enum.DestinationType.Dropbox,
								Id = destinationId,
								Name = (dropboxJobDestinationInfo.Token?.DislayName ?? destinationDataInfo?.DestinationName)
							},
							JobDestination = new JobDestinationShortInfo
							{
								Path = dropboxJobDestinationInfo.JobDestinationSettings.Path,
								IsEmergency = (dropboxJobDestinationInfo.JobDestinationSettings.JobDestinationType == JobDestinationType.Emergency)
							}
						});
					}
				}
			}
			catch (Exception obj)
			{
				log.Error(obj, "DoSaveDestinationSettings");
				result = new ResponseInfo<JobLinkDestinationShortInfo>(obj);
			}
			log.Debug<string, ResponseInfo<JobLinkDestinationShortInfo>>("{0}. Return: \"{1}\".", "DoSaveDestinationSettings", result);
			return result;
		}

		// ******************************************************************

		protected override ResponseInfo<TestResultInfo> DoTestDestination(BaseJobDestintionInfo jobDestinationInfo, Dictionary<string, string> parameters)
		{
			var log = DropboxHandler.Log;
			log.Debug("{0}. Begin. JobDestinationInfo: \"{1}\".", "DoTestDestination", jobDestinationInfo);
			var result = default(ResponseInfo<TestResultInfo>);
			try
			{
				var dropboxJobDestinationInfo = (JobDestinationDropboxInfo)jobDestinationInfo;
				IConfiguration configuration;
				using (var xDataSerializer = new XDataSerializer(true))
				{
					string accessInfoData;
					// Access info is taken in priority order: a token in the input, then the
					// stored access info of the given DestinationId, otherwise none.
					if (dropboxJobDestinationInfo.Token != null)
					{
						accessInfoData = xDataSerializer.Serialize(new DropboxAccessInfo
						{
							TokenInfo = new DropboxTokenInfo(dropboxJobDestinationInfo.Token.AccessToken, "Bearer", string.Empty, dropboxJobDestinationInfo.Token.DislayName, dropboxJobDestinationInfo.Token.RefreshToken, dropboxJobDestinationInfo.Token.ExpiresAt)
						}, (string)null);
					}
					else if (dropboxJobDestinationInfo.DestinationId.HasValue)
					{
						using (var db = new ContextDatabaseHandler(this.ServiceContext.Handler))
						{
							// A DestinationId with no stored record also yields null here, and so
							// fails the same authorization check below.
							accessInfoData = db.Destinations.LoadDestinationDataInfo(new DestinationId(dropboxJobDestinationInfo.DestinationId.Value))?.AccessInfo;
						}
					}
					else
					{
						accessInfoData = null;
					}
					if (accessInfoData == null)
					{
						// This exception is caught below, so the caller gets it as an error
						// response and no test is run.
						throw new InvalidOperationException("The destination must be authorized.");
					}
					// The test record is built only in memory and is never saved. Its type code
					// and empty DropboxConfiguration match what DoSaveDestinationSettings writes.
					var destinationSettings = xDataSerializer.Serialize(new DropboxConfiguration(), (string)null);
					var destinationDataInfo = new global::Net.Tortevik.DorneDex.Messages.Data.Destination.DestinationDataInfo
					{
						// A test before the first save carries no DestinationId at all.
						DestinationId = ((!dropboxJobDestinationInfo.DestinationId.HasValue) ? null : new DestinationId(dropboxJobDestinationInfo.DestinationId.Value)),
						AccessInfo = accessInfoData,
						DestinationType = 4,
						DestinationSettings = destinationSettings,
						DestinationName = string.Format("{0}: {1}", global::PRINORA.Channel.Contract.DataContract.Enum.DestinationType.Dropbox, dropboxJobDestinationInfo.JobDestinationSettings.Path)
					};
					// The conversion uses the serializer, so it must happen before the serializer
					// is disposed at the end of this block.
					configuration = destinationDataInfo.ToConfiguration(xDataSerializer);
				}
				// A caller-supplied ConfigurationName replaces the generated name.
				configuration.Name = (dropboxJobDestinationInfo.ConfigurationName ?? configuration.Name);
				// The test itself is run by RunTest, which gets the caller's parameters, the input
				// and the built configuration.
				result = DropboxHandler.RunTest(parameters, dropboxJobDestinationInfo, configuration);
			}
			catch (Exception obj)
			{
				log.Error(obj, "DoTestDestination");
				result = new ResponseInfo<TestResultInfo>(obj);
			}
			log.Debug<string, ResponseInfo<TestResultInfo>>("{0}. Return: \"{1}\".", "DoTestDestination", result);
			return result;
		}

		// ******************************************************************

		public override ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo> UpdateTokenInfo(global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo tokenInfo)
		{
			var log = DropboxHandler.Log;
			log.Debug("{0}. Begin. TokenInfo: \"{1}\".", "UpdateTokenInfo", tokenInfo);
			var result = default(ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo>);
			try
			{
				IConfiguration configuration;
				using (var xDataSerializer = new XDataSerializer(true))
				{
					var destinationSettings = xDataSerializer.Serialize(new DropboxConfiguration(), (string)null);
					// Only the supplied token is wrapped, with the literal "Bearer" and an empty
					// string passed as the second and third constructor arguments, in the same way
					// as in DoTestDestination.
					var accessInfoData = xDataSerializer.Serialize(new DropboxAccessInfo {
						TokenInfo = new DropboxTokenInfo(tokenInfo.AccessToken, "Bearer", string.Empty, tokenInfo.DislayName, tokenInfo.RefreshToken, tokenInfo.ExpiresAt)
					}, (string)null);
					// The name is left empty because the presenter derives the display name from
					// the configuration's access info.
					configuration = new global::Net.Tortevik.DorneDex.Messages.Data.Destination.DestinationDataInfo
					{
						AccessInfo = accessInfoData,
						DestinationType = 4,
						DestinationSettings = destinationSettings,
						DestinationName = string.Empty
					}.ToConfiguration(xDataSerializer);
				}
				var presenter = new DropboxConfigurationPresenter(configuration);
				// The tokens and expiry come back unchanged; only DislayName is replaced with what
				// the presenter produces.
				result = new ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo>(new global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo
				{
					AccessToken = tokenInfo.AccessToken,
					RefreshToken = tokenInfo.RefreshToken,
					ExpiresAt = tokenInfo.ExpiresAt,
					DislayName = presenter.CreateName()
				});
			}
			catch (Exception obj)
			{
				log.Error(obj, "UpdateTokenInfo");
				result = new ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo>(obj);
			}
			log.Debug<string, ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo>>("{0}. Return: \"{1}\".", "UpdateTokenInfo", result);
			return result;
		}

		// ******************************************************************

		public override ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo> UpdateTokenInfo(global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo tokenInfo, string endPoint)
		{
			// The endPoint argument is ignored, so both overloads behave the same.
			return this.UpdateTokenInfo(tokenInfo);
		}

		// ******************************************************************

		public override ResponseInfo<string> GetAuthUrl()
		{
			var log = DropboxHandler.Log;
			log.Debug("{0}. Begin.", "GetAuthUrl");
			var result = default(ResponseInfo<string>);
			try
			{
				// The request is for an authorization code with an empty string as the second
				// argument and the desktop application type. ConfirmAuth later exchanges the code
				// with the same application type.
				result = new ResponseInfo<string>(DropboxAuthorization.GetAuthorizationUri(AuthResponseType.Code, string.Empty, ApplicationType.Desktop).ToString());
			}
			catch (Exception obj)
			{
				log.Error(obj, "GetAuthUrl");
				result = new ResponseInfo<string>(obj);
			}
			log.Debug<string, ResponseInfo<string>>("{0}. Return: \"{1}\".", "GetAuthUrl", result);
			return result;
		}

		// ******************************************************************

		public override ResponseInfo<string> GetAuthUrl(string endPoint)
		{
			// The endPoint argument is ignored.
			return this.GetAuthUrl();
		}

		// ******************************************************************

		public override ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo> ConfirmAuth(string code)
		{
			var log = DropboxHandler.Log;
			// Only the length of the code is logged, never the code itself; a null code logs an
			// empty length.
			log.Debug("{0}. Begin. Code.Length: \"{1}\".", "ConfirmAuth", code?.Length);
			var result = default(ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo>);
			try
			{
				log.Debug("{0}. Confirming the authorization code...", "ConfirmAuth");
				// The code is exchanged first, because the account name lookup below needs the
				// resulting access token.
				var tokenInfo = DropboxAuthorization.ConfirmAuthorizationCode(code, ApplicationType.Desktop);
				var displayName = DropboxConfigurationPresenter.RequestName(tokenInfo.AccessToken);
				log.Debug("{0}. The authorization code confirmed. AccountName: \"{1}\".", "ConfirmAuth", displayName);
				result = new ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo>(new global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo
				{
					AccessToken = tokenInfo.AccessToken,
					RefreshToken = tokenInfo.RefreshToken,
					ExpiresAt = tokenInfo.ExpiresAt,
					DislayName = displayName
				});
			}
			catch (Exception obj)
			{
				log.Error(obj, "ConfirmAuth");
				result = new ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo>(obj);
			}
			log.Debug<string, ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo>>("{0}. Return: \"{1}\".", "ConfirmAuth", result);
			return result;
		}

		// ******************************************************************

		public override ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Destination.TokenInfo> ConfirmAuth(string code, string endPoint)
		{
			// The endPoint argument is ignored.
			return this.ConfirmAuth(code);
		}

		// ******************************************************************
	}
}
