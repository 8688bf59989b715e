/*
 * Maps Box cloud-storage destinations between the client-facing data contracts and the service
 * database, and runs the Box OAuth2 flow. Loading reads a stored destination record and its job
 * link, deserializes them with XDataSerializer, and copies the tokens and job settings into a
 * JobDestinationBoxInfo. Saving reverses that, writing a destination record first and then a job
 * link that refers to it. Testing builds a configuration from supplied or stored tokens and hands
 * it to RunTest, while the auth methods obtain or refresh tokens and then query the Box user to
 * fill the display name. Every method whose body is shown, apart from the constructor and the
 * endPoint overloads that simply delegate, logs entry and exit and turns any exception into an
 * error ResponseInfo instead of throwing.
 */
#region common usings

using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.OAuth2;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.AuthData;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Box;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.Client.Box;
using Net.Tortevik.Client.Box.Business.Auth;
using Net.Tortevik.Client.Box.Core.Provider;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;
#endregion

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination {
    /// <summary>
    /// Supplies Box-specific bodies for the base destination handler; each overload that takes an
    /// endPoint delegates to its form without one.
    /// </summary>
    public class BoxHandler : BaseDestinationHandler {
        /// <summary>
        /// Holds no state of its own; database access goes through the ServiceContext kept by the
        /// base class.
        /// </summary>
        public BoxHandler(
ServiceContext serviceContext) : base(serviceContext){
            ;
        }
        /// <summary>
        /// Builds the editable settings for one destination, optionally scoped to a job. When asNew
        /// is true the returned DestinationId is null, so a later DoSaveDestinationSettings treats
        /// it as a new destination and allocates a fresh id. A missing destination record falls
        /// back to the defaults, while a missing job link only logs a warning.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int? jobId,
int destinationId,
 string tag,
  bool asNew = false){
            // The logger is fetched once into a local because the static property calls
            // GetCurrentClassLogger on every access.
            var Log = BoxHandler.Log;
            Log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\".",
 nameof(this.LoadDestinationSettings),
 jobId,
 destinationId);
            ResponseInfo<BaseJobDestintionInfo> result;
            try{
                using(var databaseHandler =
 new global::Net.Tortevik.DorneDex.Context.Context.Data.ContextDatabaseHandler(this.ServiceContext.Handler)){
                    var destDestinationId = new global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId(destinationId);
                    var destDestination = databaseHandler.Destinations.LoadDestinationDataInfo(destDestinationId);
                    // An unknown id is not an error: the caller gets the same defaults as
                    // LoadDefaultDestinationSettings returns.
                    if(destDestination == null){
                        Log.Warn("{0}. Destination not found. Loading default settings... DestinationId: \"{1}\"",
 nameof(this.LoadDestinationSettings),
 destinationId);
                        ResponseInfo<BaseJobDestintionInfo> response =
 this.LoadDefaultDestinationSettings(jobId,
 tag);
                        result = response;
                    }else{
                        JobDestinationBoxInfo jobDestinationInfo = new JobDestinationBoxInfo {
                            JobId = jobId,
                            DestinationId = asNew ? default(int?): destinationId
                        };
                        using(var serializer = new global::DorneDex.Destination.Provider.Data.XDataSerializer(true)){
                            // The stored record must deserialize to a BoxConfiguration; any other
                            // type ends in the catch block as an error response.
                            var destinationInfo = serializer.ReadDestination(destDestination) as global::Net.Tortevik.DorneDex.Destination.Box.Impl.BoxConfiguration;
                            if(destinationInfo == null){
                                throw new InvalidOperationException("Can't read the instance of BoxConfiguration type.");
                            }
                            var boxAccessInfo = destinationInfo.AccessInfo
 as global::Net.Tortevik.DorneDex.Destination.Box.Impl.BoxAccessInfo;
                            // Tokens are copied only when the access info is Box-typed; each token
                            // field is null-propagated, so access info without a TokenInfo yields
                            // a TokenInfo with null tokens but with the destination name as its
                            // display name.
                            if(boxAccessInfo != null){
                                jobDestinationInfo.BoxAccessInfo = new TokenInfo {
                                    AccessToken = boxAccessInfo.TokenInfo?.AccessToken,
                                    RefreshToken = boxAccessInfo.TokenInfo?.RefreshToken,
                                    ExpiresAt = boxAccessInfo.TokenInfo?.ExpiresAt,
                                    DislayName = destinationInfo.Name
                                };
                            }
                            // With no job there is no job link to read, so default job settings
                            // are used.
                            if(jobId == null){
                                jobDestinationInfo.JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
                            }else{
                                // Only the first link for this job and destination pair is used.
                                var jobDestination = databaseHandler.Jobs.LoadJobDestinationDataInfos(new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(jobId.Value),
 destDestinationId).FirstOrDefault();
                                if(jobDestination == null){
                                    Log.Warn("{0}. JobDestination link not found. JobId: \"{1}\" DestinationId: \"{2}\"",
 nameof(this.LoadDestinationSettings),
 jobId,
 destinationId);
                                }else{
                                    // The link's Configuration is deserialized as
                                    // BoxJobDestinationInfo and its backup and retention fields
                                    // are converted with ToDesktopData; the validation flag comes
                                    // from the nested VerificationAfterUploading object.
                                    var config = serializer.Load<global::Net.Tortevik.DorneDex.Destination.Box.Impl.BoxJobDestinationInfo>(jobDestination.Configuration);
                                    jobDestinationInfo.JobDestinationSettings = new global::PRINORA.Channel.Contract.DataContract.Destination.JobDestinationSettings {
                                        BackupTypes = config.BackupTypes.ToDesktopData(),
                                        IncKeepInfo = config.IncKeepInfo.ToDesktopData(),
                                        KeepInfo = config.KeepInfo.ToDesktopData(),
                                        GfsKeepInfo = config.GfsKeepInfo.ToDesktopData(),
                                        JobDestinationType = config.JobDestinationType,
                                        Path = config.Path,
                                        ErrorOnFileValidation = config.VerificationAfterUploading.ErrorOnFileValidation,
                                        UseCleanupScanMode = config.UseCleanupScanMode,
                                        SearchInSubfolders = config.SearchInSubfolders,
                                        IsUploadSpeedLimitEnabled = config.IsUploadSpeedLimitEnabled,
                                        MaxUploadSpeedKilobytesPerSecond = config.MaxUploadSpeedKilobytesPerSecond
                                    };
                                }
                            }
                            // Must run after JobDestinationSettings is filled, because the default
                            // check is made against the completed object.
                            jobDestinationInfo.IsDefaultAdvancedSetting = DefaultBoxSetting.IsDefaultSettings(jobDestinationInfo);
                            result = new ResponseInfo<BaseJobDestintionInfo>(jobDestinationInfo);
                        }
                    }
                }
            }catch(Exception ex){
                // Database and deserialization failures are returned inside the response, so
                // callers must inspect it rather than catch.
                Log.Error(ex,
 nameof(this.LoadDestinationSettings));
                result = new ResponseInfo<BaseJobDestintionInfo>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".",
 nameof(this.LoadDestinationSettings),
 result);
            return result;
        }
        /// <summary>
        /// Uses jobId only for logging and ignores tag; the result comes from
        /// DefaultBoxSetting.CreateDefaultSettings.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int? jobId,
 string tag){
            var Log = BoxHandler.Log;
            Log.Debug("{0}. Begin. JobId: \"{1}\".",
 nameof(this.LoadDefaultDestinationSettings),
 jobId);
            ResponseInfo<BaseJobDestintionInfo> result;
            try{
                Log.Debug("{0}. Loading the default destination settings...",
 nameof(this.LoadDefaultDestinationSettings));
                result = new ResponseInfo<BaseJobDestintionInfo>(DefaultBoxSetting.CreateDefaultSettings());
            }catch(Exception ex){
                Log.Error(ex,
 nameof(this.LoadDefaultDestinationSettings));
                result = new ResponseInfo<BaseJobDestintionInfo>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".",
 nameof(this.LoadDefaultDestinationSettings),
 result);
            return result;
        }
        /// <summary>
        /// Persists a destination record and then a job link for it, returning a short summary with
        /// the destination id actually used. JobId must be set: the link save reads JobId.Value,
        /// and a null JobId raises InvalidOperationException, which the catch turns into an error
        /// response after the destination record has already been written.
        /// </summary>
        protected override ResponseInfo<JobLinkDestinationShortInfo> DoSaveDestinationSettings(BaseJobDestintionInfo jobDestintionInfo){
            var Log = BoxHandler.Log;
            Log.Debug("{0}. Begin. JobDestintionInfo: \"{1}\".",
 nameof(this.DoSaveDestinationSettings),
 jobDestintionInfo);
            ResponseInfo<JobLinkDestinationShortInfo> result;
            try{
                // Casting through object raises an InvalidCastException, caught below, when a
                // contract of another destination type arrives.
                var jobDestination = (JobDestinationBoxInfo)(object)jobDestintionInfo;
                using (var databaseHandler = new ContextDatabaseHandler(this.ServiceContext.Handler)){
                    // With no DestinationId the id becomes the highest stored LocalId plus one, or
                    // 1 when none exist; for example a highest id of 7 gives 8.
                    var destinationId = jobDestination.DestinationId ?? databaseHandler.Destinations.GetMaxDestinationId()?.LocalId + 1 ?? 1;
                    var destination = databaseHandler.Destinations.LoadDestinationDataInfo(new global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId(destinationId));
                    using (var serializer = new XDataSerializer(true)){
                        // Destination settings are always a freshly serialized empty
                        // BoxConfiguration; nothing from the contract goes into them.
                        var settings = serializer.Serialize(new global::Net.Tortevik.DorneDex.Destination.Box.Impl.BoxConfiguration());
                        global::Net.Tortevik.DorneDex.Destination.Box.Impl.BoxAccessInfo accessInfo;
                        // A new destination takes its access info from the contract's tokens. An
                        // existing destination without new tokens keeps its stored access info. An
                        // existing destination with new tokens is given a new destination id.
                        if(destination == null){
                            accessInfo = jobDestination.ToService();
                        }else{
                            var boxAccessInfo = serializer.Load<global::Net.Tortevik.DorneDex.Destination.Box.Impl.BoxAccessInfo>(destination.AccessInfo);
                            if(jobDestination.BoxAccessInfo == null){
                                accessInfo = boxAccessInfo;
                            }else{
                                // On re-authorization the old job link is removed first, so the
                                // job stops pointing at the previous destination; the old
                                // destination record itself is left in place.
                                if(jobDestination.DestinationId != null && jobDestination.JobId != null){
                                    databaseHandler.Jobs.DeleteJobDestination(new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(jobDestination.JobId.Value),
 new global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId(jobDestination.DestinationId.Value));
                                }
                                // Allocated the same way as for a new destination, e.g. a highest
                                // LocalId of 12 gives 13, and this id is used for both the
                                // destination record and the job link below.
                                var nextDestinationId = databaseHandler.Destinations.GetMaxDestinationId()?.LocalId + 1 ?? 1;
                                destinationId = nextDestinationId;
                                accessInfo = jobDestination.ToService();
                            }
                        }
                        var destinationInfo = serializer.Serialize(accessInfo);
                        // DestinationName prefers the new display name and otherwise keeps the
                        // stored one. DestinationVersion starts at 1 for a new record and is the
                        // loaded version plus one otherwise, so in the re-authorization case the
                        // new id inherits the old record's version plus one.
                        databaseHandler.Destinations.SaveDestination(new DestinationDataInfo {
                            AccessInfo = destinationInfo,
                            DestinationId = new global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId(destinationId),
                            DestinationType = (short)DestinationType.Box,
                            DestinationSettings = settings,
                            DestinationName = jobDestination.BoxAccessInfo?.DislayName ?? destination?.DestinationName,
                            DestinationVersion = destination == null ? 1 : destination.DestinationVersion + 1
                        });
                        // The link is saved after the destination so that it refers to an id that
                        // already exists, and it keeps the caller's Ord.
                        var destinationJobInfo = serializer.Serialize(jobDestination.ToJobDestinationService());
                        databaseHandler.Jobs.SaveJobDestination(new global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId(destinationId),
 new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(jobDestination.JobId.Value),
 destinationJobInfo,
 jobDestintionInfo.Ord);
                        // IsEmergency is true only when the job destination type equals Emergency;
                        // the name uses the same fallback as the saved record.
                        result = new ResponseInfo<JobLinkDestinationShortInfo>(new JobLinkDestinationShortInfo {
                            Destination = new DestinationShortInfo {
                                DestinationType = DestinationType.Box,
                                Id = destinationId,
                                Name = jobDestination.BoxAccessInfo?.DislayName ?? destination?.DestinationName
                            },
                            JobDestination = new JobDestinationShortInfo {
                                Path = jobDestination.JobDestinationSettings.Path,
                                IsEmergency = jobDestination.JobDestinationSettings.JobDestinationType == JobDestinationType.Emergency
                            }
                        });
                    }
                }
            }catch(Exception ex){
                Log.Error(ex,
 nameof(this.DoSaveDestinationSettings));
                result = new ResponseInfo<JobLinkDestinationShortInfo>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".",
 nameof(this.DoSaveDestinationSettings),
 result);
            return result;
        }
        /// <summary>
        /// Tests connectivity by building an IConfiguration for the destination and passing it,
        /// with the caller's parameters, to the base RunTest. Tokens on the contract take
        /// precedence over stored ones, so a destination that was just authorized but not yet saved
        /// can be tested. Stored access info is used only when a DestinationId exists; without
        /// either source the test fails with an authorization error.
        /// </summary>
        protected override ResponseInfo<TestResultInfo> DoTestDestination(BaseJobDestintionInfo jobDestinationInfo,
 Dictionary<string, string> parameters) {
            var Log = BoxHandler.Log;
            Log.Debug("{0}. Begin. JobDestinationInfo: \"{1}\".",
 nameof(this.DoTestDestination),
 jobDestinationInfo);
            ResponseInfo<TestResultInfo> result;
            try{
                var jobDestinationBoxInfo = (JobDestinationBoxInfo)(object)jobDestinationInfo;
                global::Net.Tortevik.DorneDex.Destination.Core.IConfiguration configuration;
                using (var serializer = new global::DorneDex.Destination.Provider.Data.XDataSerializer(true)){
                    string accessInfo;
                    if(jobDestinationBoxInfo.BoxAccessInfo != null){
                        // The contract carries no token type or creation time, so Bearer and the
                        // current local time are filled in.
                        global::Net.Tortevik.DorneDex.Destination.Box.Impl.BoxAccessInfo info = new global::Net.Tortevik.DorneDex.Destination.Box.Impl.BoxAccessInfo {
                            TokenInfo = new global::Net.Tortevik.DorneDex.Destination.Box.Impl.BoxTokenInfo {
                                AccessToken = jobDestinationBoxInfo.BoxAccessInfo.AccessToken,
                                TokenType = "Bearer",
                                CreatedAt = DateTime.Now,
                                ExpiresAt = jobDestinationBoxInfo.BoxAccessInfo.ExpiresAt,
                                RefreshToken = jobDestinationBoxInfo.BoxAccessInfo.RefreshToken
                            }
                        };
                        accessInfo = serializer.Serialize(info);
                    }else if(jobDestinationBoxInfo.DestinationId != null){
                        using (var databaseHandler = new global::Net.Tortevik.DorneDex.Context.Context.Data.ContextDatabaseHandler(this.ServiceContext.Handler)){
                            // A DestinationId with no stored record gives null here and leads to
                            // the same authorization error.
                            accessInfo = databaseHandler.Destinations.LoadDestinationDataInfo(new global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId(jobDestinationBoxInfo.DestinationId.Value))?.AccessInfo;
                        }
                    }else{
                        accessInfo = null;
                    }
                    if(accessInfo == null){
                        throw new InvalidOperationException("The destination must be authorized.");
                    }
                    // As when saving, the configuration settings are an empty BoxConfiguration.
                    var settings = serializer.Serialize(new global::Net.Tortevik.DorneDex.Destination.Box.Impl.BoxConfiguration());
                    // DestinationId stays null for an unsaved destination; the name is the Box
                    // type value, a colon, and the job path.
                    configuration = new global::Net.Tortevik.DorneDex.Messages.Data.Destination.DestinationDataInfo {
                        DestinationId = jobDestinationBoxInfo.DestinationId != null ?
 new global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId(jobDestinationBoxInfo.DestinationId.Value) : null,
                        AccessInfo = accessInfo,
                        DestinationType = (short)DestinationType.Box,
                        DestinationSettings = settings,
                        DestinationName = string.Format("{0}: {1}",
 global::Net.Tortevik.PRINORA.Defs.Lic.DestinationType.Box,
 jobDestinationBoxInfo.JobDestinationSettings.Path)
                    }.ToConfiguration(serializer);
                }
                // A caller-supplied ConfigurationName overrides the name produced by
                // ToConfiguration.
                configuration.Name = jobDestinationBoxInfo.ConfigurationName ?? configuration.Name;
                result = RunTest(parameters,
 jobDestinationBoxInfo,
 configuration);
            }catch(Exception ex){
                Log.Error(ex,
 nameof(this.DoTestDestination));
                result = new ResponseInfo<TestResultInfo>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".",
 nameof(this.DoTestDestination),
 result);
            return result;
        }
        /// <summary>
        /// Refreshes the Box tokens through OAuth2LocalHandler, then calls the Box user-info
        /// request with the refreshed token to fill the display name. If either call fails, the
        /// caller gets an error response and no partial tokens.
        /// </summary>
        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo){
            var Log = BoxHandler.Log;
            Log.Debug("{0}. Begin. TokenInfo: \"{1}\".",
 nameof(this.UpdateTokenInfo),
 tokenInfo);
            ResponseInfo<TokenInfo> result;
            try{
                var authInfo = OAuth2LocalHandler.RefreshBoxToken(new global::Net.Tortevik.DorneDex.Destination.Box.Impl.BoxTokenInfo {
                    AccessToken = tokenInfo.AccessToken,
                    RefreshToken = tokenInfo.RefreshToken,
                    ExpiresAt = tokenInfo.ExpiresAt,
                    TokenType = "Bearer"
                });
                // The authenticator lambda ignores its argument and always yields the refreshed
                // token.
                var response = (new BoxUserInfoRequest()).Execute(new BoxClient(new global::Net.Tortevik.Client.Box.Business.Auth.BoxAuthenticator((_) => authInfo), BoxClient.DefaultApiUrl));
                result = new ResponseInfo<TokenInfo>(new TokenInfo {
                    AccessToken = authInfo.AccessToken,
                    RefreshToken = authInfo.RefreshToken,
                    ExpiresAt = authInfo.ExpiresAt,
                    DislayName = string.IsNullOrEmpty(response.Data.Name) ? response.Data.Login : response.Data.Name
                });
            }catch(Exception ex){
                Log.Error(ex,
 nameof(this.UpdateTokenInfo));
                result = new ResponseInfo<TokenInfo>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".",
 nameof(this.UpdateTokenInfo),
 result);
            return result;
        }
        /// <summary>
        /// The endpoint is ignored for this provider, and the call goes to the Box client's API address.
        /// </summary>
        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo,
 string endPoint) {
            return this.UpdateTokenInfo(tokenInfo);
        }
        /// <summary>
        /// Returns the absolute Box authorization URI built from the PrinoraAuthDataBox data,
        /// passing an empty string to GetAuthorizationUri.
        /// </summary>
        public override ResponseInfo<string> GetAuthUrl(){
            var Log = BoxHandler.Log;
            Log.Debug("{0}. Begin.",
 nameof(this.GetAuthUrl));
            ResponseInfo<string> result;
            try{
                result = new ResponseInfo<string>((new BoxAuthorization(new PrinoraAuthDataBox())).GetAuthorizationUri(string.Empty).AbsoluteUri);
            }catch(Exception ex){
                Log.Error(ex,
 nameof(this.GetAuthUrl));
                result = new ResponseInfo<string>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".",
 nameof(this.GetAuthUrl),
 result);
            return result;
        }
        /// <summary>
        /// endPoint is ignored, as in the other endPoint overloads.
        /// </summary>
        public override ResponseInfo<string> GetAuthUrl(string endPoint){
            return this.GetAuthUrl();
        }
        /// <summary>
        /// Exchanges an authorization code for tokens and looks up the user's display name. Only
        /// the code's length is logged, so the code itself does not appear in the log.
        /// </summary>
        public override ResponseInfo<TokenInfo> ConfirmAuth(string code) {
            var Log = BoxHandler.Log;
            Log.Debug("{0}. Begin. Code.Length: \"{1}\".",
 nameof(this.ConfirmAuth),
 code?.Length);
            ResponseInfo<TokenInfo> result;
            try {
                var confirm = (new BoxAuthorization(new PrinoraAuthDataBox())).ConfirmAuthorization(code);
                // An empty Error marks success; otherwise the error and its description, joined by
                // a colon, become the exception message that ends up in the error response.
                if(string.IsNullOrEmpty(confirm.Data.Error)){
                    // The user lookup is authenticated with the newly issued tokens.
                    var response = (new BoxUserInfoRequest()).Execute(new BoxClient(new global::Net.Tortevik.Client.Box.Business.Auth.BoxAuthenticator((_) => confirm.Data), BoxClient.DefaultApiUrl));
                    result = new ResponseInfo<TokenInfo>(new TokenInfo {
                        AccessToken = confirm.Data.AccessToken,
                        RefreshToken = confirm.Data.RefreshToken,
                        ExpiresAt = confirm.Data.ExpiresAt,
                        DislayName = string.IsNullOrEmpty(response.Data.Name) ? response.Data.Login : response.Data.Name
                    });
                } else {
                    throw new InvalidOperationException(confirm.Data.Error + ": " + confirm.Data.ErrorDescription);
                }
            }catch (Exception ex){
                Log.Error(ex,
 nameof(this.ConfirmAuth));
                result = new ResponseInfo<TokenInfo>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".",
 nameof(this.ConfirmAuth),
 result);
            return result;
        }
        /// <summary>
        /// endPoint is ignored, and the call goes to the single-argument ConfirmAuth.
        /// </summary>
        public override ResponseInfo<TokenInfo> ConfirmAuth(string code,
 string endPoint) {
            return this.ConfirmAuth(code);
        }

        /// <summary>
        /// Expression-bodied, so each access asks LogManager again for the logger named after this
        /// class.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
