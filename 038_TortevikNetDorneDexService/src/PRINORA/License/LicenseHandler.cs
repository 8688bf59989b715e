/*
 * Queries, activates and revokes the agent's license through a remote account API, and stores the
 * outcome in a persisted license state. Each request method takes the agent identificator from the
 * context and signs the agent key together with the OS signature to form an access token. It then
 * sends the request and checks that the response's access token verifies against the agent key
 * before trusting it. Accepted responses go through SaveState, which copies the response fields
 * into the state. Any exception goes through SaveBadState, which records when failures began and,
 * once they outlast the validation timeout, demotes a non-trial license to trial; the exception is
 * then rethrown. Both save methods can listen to the state's PropertyChanged during the edit, so
 * the desktop callback runs only when a property actually changed.
 */
using System;
using System.ComponentModel;
using System.Security.Authentication;
using NLog;
using Net.Tortevik.PRINORA.Defs.Def;
using Net.Tortevik.PRINORA.Defs.Lic;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Model;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.License.Ext;
using Tortevik.Net.DorneDex.Service.State.States;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.OS;
using Net.Tortevik.DorneDex.Web.Client;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using ApplicationType = Net.Tortevik.PRINORA.Defs.Def.ApplicationType;
using LicenseType = Net.Tortevik.PRINORA.Defs.Lic.LicenseType;

namespace Tortevik.Net.DorneDex.Service.PRINORA.License
{
    public static class LicenseHandler
    {
        /// <summary>
        /// Limit in days, compared with the days since the first failed request, used when the
        /// stored state has no LicenseValidationTimeout; for example, a first failure 61 days ago
        /// with no stored timeout gives 61 &gt; 60, which triggers demotion in SaveBadState.
        /// </summary>
        private const int LicenseValidationTimeoutDefault = 60;

        /// <summary>
        /// A property, so every access calls GetCurrentClassLogger; each method reads it once into
        /// a local.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     Отозвать лицензию агента
        /// </summary>
        internal static void RemoveLicense( ServiceContext context )
        {
            // Success saves the returned status. A missing identificator, an unverifiable token, a
            // refusal from the server or any transport error is recorded through SaveBadState and
            // rethrown, so callers only ever see failures as exceptions.
            Logger log = Log;
            log.Debug( "{0}. Begin.", nameof(RemoveLicense) );
            try
            {
                var identificator = context.AgentIdentificator;
                if ( identificator == null )
                    throw new InvalidOperationException( "Agent identificator is null" );
                // The OS signature is sent with the request and is also combined with the agent
                // key by Cryptography.Sign to form the access token.
                string osSignature = OsUtils.GetOsSignature();

                log.Debug( "{0}. Web service request... AgentKey: \"{1}\".", nameof(RemoveLicense), identificator.AgentKey );
                // The request is built from the identificator the invoke helper passes to the
                // lambda, while the response token below is checked against the key of the local
                // identificator read above.
                LicenseResponseDataInfo response = PrinoraAgentKeyHandler.PrinoraAccountApiInvoke( context,
                                                                                           ( client, agentIdentificator ) => client.RemoveLicenseKey( new LicenseRequestDataInfo
                                                                                                                                                      {
                                                                                                                                                          AgentKey    = agentIdentificator.AgentKey,
                                                                                                                                                          AccessToken = Cryptography.Sign( agentIdentificator.AgentKey, osSignature ),
                                                                                                                                                          OsSignature = osSignature
                                                                                                                                                      } ) );
                log.Debug( "{0}. Response. IsSuccess: \"{1}\"; LicenseType; \"{2}\"; StopTrialDate: \"{3}\"; ErrorMessage: \"{4}\".",
                           nameof( RemoveLicense ), response.IsSuccess, response.LicenseType, response.StopTrialDate, response.ErrorMessage );
                // The token is checked before IsSuccess is read, so an unverifiable response never
                // reaches SaveState even when it claims success.
                if ( !Cryptography.ValidSign( response.AccessToken, identificator.AgentKey ) )
                {
                    log.Debug( "{0}. Invalid response.", nameof(RemoveLicense) );
                    throw new AuthenticationException( "Access token is not valid." );
                }
                // A refusal becomes an InvalidCredentialException carrying the server's text, and
                // the catch below turns it into a bad-state record.
                if ( response.IsSuccess )
                {
                    log.Debug( "{0}. Saving the license status...", nameof(RemoveLicense) );
                    SaveState( context, response );
                }
                else
                    throw new InvalidCredentialException( response.ErrorMessage );
            }
            catch ( Exception exception )
            {
                log.Error( exception, nameof(RemoveLicense) );
                // The stored message is built from the exception chain by GetFullMessage, with the
                // parts joined by " > ". Callbacks are left off here, so the desktop is not
                // notified.
                SaveBadState( context, errorMessage: exception.GetFullMessage( 128, " > " ) );
                // The bare throw keeps the original stack trace after the bad state has been
                // written.
                throw;
            }
            log.Debug( "{0}. Return.", nameof(RemoveLicense) );
        }

        /// <summary>
        ///     Обновить лицензию агента по http
        /// </summary>
        internal static void UpdateLicense( ServiceContext context, bool runCallBackIfModelChange = true )
        {
            // Unlike RemoveLicense and ActivateKey, an unverifiable token here is only logged:
            // nothing is saved and no exception is raised, so the stored state keeps its earlier
            // values and its BadRequestDate.
            Logger log = Log;
            log.Debug( "{0}. Begin. RunCallBackIfModelChange: \"{1}\".", nameof(UpdateLicense), runCallBackIfModelChange );
            try
            {
                // A missing identificator throws inside the try, so it too is recorded by
                // SaveBadState before being rethrown.
                var identificator = context.AgentIdentificator ?? throw new InvalidOperationException( "Agent identificator is null." );
                string osSignature = OsUtils.GetOsSignature();


                log.Debug( "{0}. Web service request... AgentKey: \"{1}\".", nameof(UpdateLicense), identificator.AgentKey );
                // Besides the signed key, the request tells the server which stage the service
                // application is at, cast from the AboutApp value to the API's stage type.
                LicenseResponseDataInfo response = PrinoraAgentKeyHandler.PrinoraAccountApiInvoke( context,
                                                                                           ( client, agentIdentificator ) => client.GetLicense( new GetLicenseRequestDataInfo
                                                                                                                                                {
                                                                                                                                                    AgentKey    = agentIdentificator.AgentKey,
                                                                                                                                                    AccessToken = Cryptography.Sign( agentIdentificator.AgentKey, osSignature ),
                                                                                                                                                    OsSignature = osSignature,
                                                                                                                                                    Stage       = (PrinoraApplicationStage) AboutApp.GetAppStage( ApplicationType.ServiceApp )
                                                                                                                                                } ) );
                log.Debug( "{0}. Response. IsSuccess: \"{1}\"; LicenseType; \"{2}\"; StopTrialDate: \"{3}\"; ErrorMessage: \"{4}\".",
                           nameof( UpdateLicense ), response.IsSuccess, response.LicenseType, response.StopTrialDate, response.ErrorMessage );
                if ( !Cryptography.ValidSign( response.AccessToken, identificator.AgentKey ) )
                    log.Warn( "{0}. The sign is not valid.", nameof(UpdateLicense) );
                else
                {
                    log.Debug( "{0}. Saving the license status...", nameof(UpdateLicense) );
                    // IsSuccess is not checked here, so any verified response is copied into the
                    // state, whether or not the server reported success. The callback flag is
                    // passed through so the desktop can be told about changes.
                    SaveState( context, response, runCallBackIfModelChange );
                }
            }
            catch ( Exception exception )
            {
                log.Error( exception, nameof(UpdateLicense) );
                SaveBadState( context, runCallBackIfModelChange, exception.GetFullMessage( 128, " > " ) );
                throw;
            }
            log.Debug( "{0}. Return.", nameof(UpdateLicense) );
        }

        /// <summary>
        ///     Активация лицензии агента
        /// </summary>
        internal static bool ActivateKey( ServiceContext context, string licenseKey, out string message )
        {
            // The client is registered and checked first, so activation is signed with the
            // identificator the server currently knows. The method returns true with an empty
            // message on success and false with the server's message on refusal. Signature and
            // transport failures are recorded as a bad state and thrown.
            Logger log = Log;
            log.Debug( "{0}. Begin. LicenseKey.Length: \"{1}\".", nameof(ActivateKey), licenseKey?.Length );
            try
            {
                try
                {
                    var server = PrinoraAgentKeyHandler.RegisterAndCheckPrinoraClient( context, false );
                    if ( server != null )
                    {
                        // When the server reports a different agent key, its identificator
                        // replaces the one in the context and is persisted, so the activation
                        // request below uses it.
                        if ( server.Identificator?.AgentKey != context.AgentIdentificator?.AgentKey )
                        {
                            context.AgentIdentificator = server.Identificator;
                            // The null-conditional call covers a server result without an
                            // identificator; the context identificator is then null and the check
                            // after this block throws.
                            context.AgentIdentificator?.Save();
                        }
                    }
                }
                catch ( Exception exception )
                {
                    log.Error( exception, "{0}. Failed to validate the app.", nameof( ActivateKey ) );
                    // Any registration error is rethrown as InvalidOperationException with the
                    // inner exception's text, and the outer catch records it as a bad state.
                    throw new InvalidOperationException( $"Failed to validate the app. AppKey: \"{exception}\"." );
                }

                // Read after registration, because the block above may have replaced the context's
                // identificator.
                var identificator = context.AgentIdentificator ?? throw new InvalidOperationException( "Agent identificator is null." );
                string osSignature = OsUtils.GetOsSignature();

                log.Debug( "{0}. Web service request... AgentKey: \"{1}\"", nameof(ActivateKey), identificator.AgentKey );
                LicenseResponseDataInfo response = PrinoraAgentKeyHandler.PrinoraAccountApiInvoke( context,
                                                                                           ( client, agentIdentificator ) => client.ActivateLicenseKey( new LicenseRequestDataInfo
                                                                                                                                                        {
                                                                                                                                                            AgentKey      = agentIdentificator.AgentKey,
                                                                                                                                                            AccessToken   = Cryptography.Sign( agentIdentificator.AgentKey, osSignature ),
                                                                                                                                                            ActivationKey = licenseKey,
                                                                                                                                                            OsSignature   = osSignature
                                                                                                                                                        } ) );
                log.Debug( "{0}. Response. IsSuccess: \"{1}\"; LicenseType; \"{2}\"; StopTrialDate: \"{3}\"; ErrorMessage: \"{4}\".",
                           nameof( UpdateLicense ), response.IsSuccess, response.LicenseType, response.StopTrialDate, response.ErrorMessage );
                // A failed token check throws, so neither the state nor the out message is set and
                // the caller gets the exception.
                if ( !Cryptography.ValidSign( response.AccessToken, identificator.AgentKey ) )
                {
                    throw new AuthenticationException( "Access token is not valid." );
                }
                log.Debug( "{0}. The response has successfully verified.", nameof(UpdateLicense) );
                // On a refusal no state is written; only the server's ErrorMessage is passed back
                // through message.
                if ( response.IsSuccess )
                {
                    log.Debug( "{0}. Saving the license status... Response: \"{1}\".", nameof(UpdateLicense), response );
                    SaveState( context, response );
                    // An empty message is what makes the method return true.
                    message = string.Empty;
                }
                else
                    message = response.ErrorMessage;
            }
            catch ( Exception exception )
            {
                log.Error( exception, nameof(UpdateLicense) );
                SaveBadState( context, errorMessage: exception.GetFullMessage( 128, " > " ) );
                throw;
            }
            // The result is true exactly when message is null or empty.
            var result = string.IsNullOrEmpty( message );
            log.Debug( "{0}. Return: \"{1}\".", nameof( UpdateLicense ), result );
            return result;
        }

        /// <summary>
        ///     Сохраняет состояние лицензии
        /// </summary>
        internal static void SaveState( ServiceContext context, LicenseResponseDataInfo response, bool runCallBackIfModifed = false )
        {
            // A null response is rejected before any state is touched.
            if ( response == null ) throw new ArgumentNullException( nameof(response) );
            Logger log = Log;
            log.Debug( "{0}. Begin. Response.IsSuccess: \"{1}\"; Response.LicenseType: \"{2}\"; Response.StopTrialDate: \"{3}\"; Response.ErrorMessage: \"{4}\"; RunCallBackIfModifed: \"{5}\".",
                       nameof( SaveState ), response.IsSuccess, response.LicenseType, response.StopTrialDate, response.ErrorMessage, runCallBackIfModifed );
            // The handler below flips this flag when the state object it is attached to raises
            // PropertyChanged during the edit, and the flag decides whether the desktop is
            // notified.
            bool changeLicense = false;
            PropertyChangedEventHandler onStateChanged = ( sender, args ) => changeLicense = true;
            PrinoraLicenseState state = null;
            try
            {
                // The handler can only be attached to an existing object, so when callbacks are
                // wanted and there is no state yet, an empty one is created first.
                if ( runCallBackIfModifed )
                {
                    state = context.ServiceStates.PrinoraLicenseStateManager.StateObject ?? context.ServiceStates.PrinoraLicenseStateManager.EditState( state1 => new PrinoraLicenseState() );
                    state.PropertyChanged += onStateChanged;
                }
                // The lambda changes the instance it receives and returns it, so a subscribed
                // state object raises its change events during this edit. The returned state is
                // the one sent to the desktop below.
                state = context.ServiceStates.PrinoraLicenseStateManager.EditState( state1 =>
                                                                                {
                                                                                    log.Debug( "{0}. Edit state... State: \"{1}\".", nameof( SaveState ), state1 );
                                                                                    try
                                                                                    {
                                                                                        if ( state1 == null )
                                                                                            state1 = new PrinoraLicenseState();

                                                                                        state1.LicenseId = response.LicenseId;
                                                                                        state1.LicenseKey = response.LicenseShortKey;
                                                                                        // The change date is stamped before the type is
                                                                                        // overwritten; in the opposite order the comparison
                                                                                        // would never see a difference.
                                                                                        if ( state1.LicenseType != (LicenseType) response.LicenseType )
                                                                                            state1.LicenseChangeDate = DateTime.UtcNow;
                                                                                        state1.LicenseType = (LicenseType) response.LicenseType;
                                                                                        // A missing version part defaults to int.MaxValue,
                                                                                        // so an absent limit compares above any real version
                                                                                        // number.
                                                                                        state1.MaxAllowedVersion = new ProductVersion
                                                                                        {
                                                                                            MajorVersion = response.MaxVersion?.MajorVersion ?? int.MaxValue,
                                                                                            MinorVersion = response.MaxVersion?.MinorVersion ?? int.MaxValue,
                                                                                            PatchVersion = response.MaxVersion?.PatchVersion ?? int.MaxValue
                                                                                        };
                                                                                        // A successful response clears every failure marker:
                                                                                        // the failure date, message, demoted type and alert.
                                                                                        // This restarts the failure window used by
                                                                                        // SaveBadState.
                                                                                        state1.BadRequestDate = null;
                                                                                        state1.ActualDate = DateTime.UtcNow;
                                                                                        state1.BadRequestMessage = string.Empty;
                                                                                        state1.LicenseValidationTimeout = response.LicenseValidationTimeout;
                                                                                        state1.StopTrialDate = response.StopTrialDate;
                                                                                        state1.BadLicenseType = null;
                                                                                        state1.Alert = false;
                                                                                        state1.StopSubscriptionsDate = response.StopSubscriptionDate;
                                                                                        // The server sends relative paths that are appended
                                                                                        // to ServiceHomePage; for example, a path "/renew"
                                                                                        // gives ServiceHomePage + "/renew". Without a path,
                                                                                        // the home page itself is used.
                                                                                        state1.RenewSubscriptionUrlDecode = response.EndPoint?.RenewSubscriptionsUrl == null
                                                                                                                                ? ProductProvider.ProductInfo.ServiceHomePage
                                                                                                                                : ProductProvider.ProductInfo.ServiceHomePage + response.EndPoint.RenewSubscriptionsUrl;
                                                                                        state1.PurchaseLicenseUrlDecode = response.EndPoint?.PurcheseLicenseUrl == null
                                                                                                                              ? ProductProvider.ProductInfo.ServiceHomePage
                                                                                                                              : ProductProvider.ProductInfo.ServiceHomePage + response.EndPoint.PurcheseLicenseUrl;

                                                                                        // Here the fallback is DownloadPage rather than the
                                                                                        // home page, but a supplied path is still appended
                                                                                        // to ServiceHomePage.
                                                                                        state1.DownloadMaxAllowedVersionUrl = response.EndPoint?.DownloadMaxAllowedVersionUrl == null
                                                                                                                                  ? ProductProvider.ProductInfo.DownloadPage
                                                                                                                                  : ProductProvider.ProductInfo.ServiceHomePage + response.EndPoint.DownloadMaxAllowedVersionUrl;
                                                                                        // Without a web-log feature in the response, the
                                                                                        // web-log link points to the service home page.
                                                                                        state1.WebLogUri = response.WebLogFeature?.WebLogUri ?? ProductProvider.ProductInfo.ServiceHomePage;
                                                                                        // The explicit cast to PrinoraSubscriptionFeature is
                                                                                        // needed before ToService can be applied to this
                                                                                        // response property.
                                                                                        state1.WebLogFeature = ( (PrinoraSubscriptionFeature) response.WebLogFeature ).ToService();
                                                                                        state1.EmailNotificationFeature = response.EmailNotificationFeature.ToService();
                                                                                        // The existing AccountInfo object is filled in
                                                                                        // rather than replaced; missing account details
                                                                                        // become empty strings.
                                                                                        state1.AccountInfo.Name = response.AccountInfo?.Name ?? string.Empty;
                                                                                        state1.AccountInfo.Email = response.AccountInfo?.Email ?? string.Empty;
                                                                                        state1.NeedForceUpdate = response.NeedUpdate;
                                                                                        state1.DownAlertFeature = response.DownAlertFeature.ToService();
                                                                                        state1.AllowUploadStatistic = response.AllowUploadStatistic;
                                                                                        // Without feature permissions from the server, the
                                                                                        // knowledge-base link is not allowed.
                                                                                        state1.AllowKnowleadgeBaseUrl = response.FeaturePermissions?.AllowKnowleadgeBaseUrl ?? false;
                                                                                    }
                                                                                    catch(Exception ex)
                                                                                    {
                                                                                        // The failure is logged here with the lambda's
                                                                                        // context and then rethrown.
                                                                                        log.Error( ex, "{0}. Failed to edit state.", nameof(SaveState) );
                                                                                        throw;
                                                                                    }

                                                                                    log.Debug( "{0}. Edit state. Return: \"{1}\".", nameof( SaveState ), state1 );
                                                                                    return state1;
                                                                                } );
                // The desktop is notified only when callbacks were requested and at least one
                // property change was observed.
                if ( runCallBackIfModifed && changeLicense )
                {
                    log.Debug( "{0}. The license state has updated.", nameof( SaveState ) );
                    if (state == null)
                        log.Warn( "{0}. State object is null.", nameof( SaveState ) );
                    else
                        context.DesktopCallback?.UpdateLicense( state.ToDesktopData( context ) );
                }
            }
            catch ( Exception exception )
            {
                log.Error( exception, nameof(SaveState) );
                throw;
            }
            finally
            {
                // Detaching in finally means the handler does not stay attached after success or
                // failure, where it would keep flipping this call's captured flag.
                if ( runCallBackIfModifed )
                {
                    // The handler is removed from whatever state object is current now, which is
                    // read again rather than taken from the local variable.
                    state = context.ServiceStates.PrinoraLicenseStateManager.StateObject;
                    if ( state != null )
                        state.PropertyChanged -= onStateChanged;
                }
            }
            log.Debug( "{0}. Return.", nameof( SaveState ) );
        }

        /// <summary>
        ///     Сохраняет состояние плохого запроса лицензии
        /// </summary>
        internal static void SaveBadState( ServiceContext context, bool runCallBackIfModifed = false, string errorMessage = "" )
        {
            // Records a failed license request. The failure date is set only on the first failure,
            // so elapsed time keeps growing across calls until a successful SaveState clears it.
            Logger log = Log;
            log.Debug( "{0}. Begin. RunCallBackIfModifed: \"{1}\"; ErrorMessage: \"{2}\".", nameof( SaveBadState ), runCallBackIfModifed, errorMessage );
            bool changeLicense = false;
            PropertyChangedEventHandler onStateChanged = ( sender, args ) => changeLicense = true;
            PrinoraLicenseState state = null;
            try
            {
                // Unlike SaveState, no state is created here, so when none exists yet no handler
                // is attached and the desktop is not notified of this first failure.
                if ( runCallBackIfModifed )
                {
                    state = context.ServiceStates.PrinoraLicenseStateManager.StateObject;
                    if ( state != null )
                        context.ServiceStates.PrinoraLicenseStateManager.StateObject.PropertyChanged += onStateChanged;
                }
                state = context.ServiceStates.PrinoraLicenseStateManager.EditState( state1 =>
                                                                                {
                                                                                    log.Debug( "{0}. Edit state... State: \"{1}\".", nameof( SaveBadState ), state1 );
                                                                                    try
                                                                                    {
                                                                                        if ( state1 == null )
                                                                                            state1 = new PrinoraLicenseState();

                                                                                        // The ??= operator keeps the time of the first
                                                                                        // failure instead of the latest one.
                                                                                        state1.BadRequestDate ??= DateTime.UtcNow;
                                                                                        // An empty error message selects the connectivity
                                                                                        // text; otherwise the validation-error text with the
                                                                                        // message inserted is used.
                                                                                        string msg = string.IsNullOrEmpty( errorMessage )
                                                                                                         ? string.Format( Strings.Ws_CheckInternetConnection, errorMessage )
                                                                                                         : string.Format( Strings.Ws_LicenseValidationError1, errorMessage );
                                                                                        // The elapsed time since the first failure drives
                                                                                        // both the alert and the demotion below.
                                                                                        TimeSpan ts = DateTime.UtcNow - state1.BadRequestDate.Value;
                                                                                        // Once failures have lasted more than 23 hours the
                                                                                        // alert is raised; for example, a first failure 24
                                                                                        // hours ago gives TotalHours 24, so Alert becomes
                                                                                        // true.
                                                                                        state1.Alert = ts.TotalHours > 23;
                                                                                        // For example, with a stored timeout of 30 days and
                                                                                        // a first failure 31 days ago, 31 > 30 selects the
                                                                                        // demotion branch.
                                                                                        if ( ts.TotalDays > ( state1.LicenseValidationTimeout ?? LicenseValidationTimeoutDefault ) )
                                                                                        {
                                                                                            // The license type in force before demotion is saved
                                                                                            // only once, so later calls, when LicenseType is
                                                                                            // already Trial, still see the original type.
                                                                                            if ( state1.BadLicenseType == null )
                                                                                                state1.BadLicenseType = state1.LicenseType;
                                                                                            // A trial license has nothing to demote; only the
                                                                                            // message is stored.
                                                                                            if ( state1.BadLicenseType.Value == LicenseType.Trial )
                                                                                                state1.BadRequestMessage = msg;
                                                                                            else
                                                                                            {
                                                                                                // A paid license is demoted to Trial and its key is
                                                                                                // cleared, with the message naming the type that was
                                                                                                // lost. LicenseChangeDate is not updated on this
                                                                                                // path.
                                                                                                state1.BadRequestMessage = string.Format( Strings.Ws_FailedToUpdateLicenseInfo2, state1.BadLicenseType.Value, msg );
                                                                                                state1.LicenseType = LicenseType.Trial;
                                                                                                state1.LicenseKey = string.Empty;
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                            state1.BadRequestMessage = msg;
                                                                                    }
                                                                                    catch(Exception ex)
                                                                                    {
                                                                                        log.Error( ex, "{0}. Failed to edit state.", nameof(SaveBadState) );
                                                                                        throw;
                                                                                    }

                                                                                    log.Debug( "{0}. Edit state. Return: \"{1}\".", nameof( SaveBadState ), state1 );
                                                                                    return state1;
                                                                                } );
                // The state passed to the desktop is the one returned by EditState.
                if ( runCallBackIfModifed && changeLicense )
                    context.DesktopCallback?.UpdateLicense( state.ToDesktopData( context ) );
            }
            catch ( Exception exception )
            {
                log.Error( exception, nameof(SaveBadState) );
                throw;
            }
            finally
            {
                if ( runCallBackIfModifed )
                {
                    // As in SaveState, the handler is removed from the current state object so it
                    // does not stay attached after the call.
                    state = context.ServiceStates.PrinoraLicenseStateManager.StateObject;
                    if ( state != null )
                        state.PropertyChanged -= onStateChanged;
                }
            }
            log.Debug( "{0}. Return.", nameof( SaveBadState ) );
        }
    }
}
