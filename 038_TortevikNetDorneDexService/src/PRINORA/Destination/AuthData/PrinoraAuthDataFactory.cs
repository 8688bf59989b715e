/*
 * Supplies fixed OAuth client registration values for Google Drive, Yandex Disk, Box and OneDrive
 * destinations through the IAuthData interface. Each class answers the same five properties. Most
 * return literals, while OneDrive switches on the service type given to its constructor. The
 * Google classes are reached through PrinoraAuthDataGoogleFactory, which picks one by the access
 * token's version, so tokens of different versions are handled with different client data. The
 * only instance state is the OneDrive service type, and every property is computed again on each
 * read.
 */
using System;
using System.Text;
using NLog;
using Net.Tortevik.Client.OneDrive.Business.Model;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.AuthData
{
    /// <summary>
    /// Sign-in data used for Google access tokens of version 2 and 3. It is chosen by
    /// PrinoraAuthDataGoogleFactory.
    /// </summary>
    public class PrinoraAuthDataGoogle2 : global::Net.Tortevik.Client.Common.Auth.IAuthData
    {
        public string ClientId
        {
            // Not the literal itself: its ASCII bytes go through StringTools.AgregateString, and
            // that output is returned, recomputed on every read.
            get { return global::Net.Tortevik.DorneDex.Tools.StringTools.AgregateString(Encoding.ASCII.GetBytes("YOUR_GOOGLE_CLIENT_ID")); }
        }

        public string ClientSecret
        {
            // Handled the same way as ClientId, so both values of this version go through
            // AgregateString.
            get { return global::Net.Tortevik.DorneDex.Tools.StringTools.AgregateString(Encoding.ASCII.GetBytes("YOUR_GOOGLE_CLIENT_SECRET")); }
        }

        public string RedirectUri
        {
            // Web callback used by versions 2 and 3, unlike the out-of-band value that version 1
            // uses.
            get { return "https://backup-app.example/oauth/googledrive"; }
        }

        public string Scope
        {
            // Two space-separated scopes: per-file Drive access plus the basic profile. Version 1
            // asks for whole-drive access instead.
            get { return "https://www.googleapis.com/auth/drive.file https://www.googleapis.com/auth/userinfo.profile"; }
        }

        public string EndPointResource
        {
          // Empty because no resource identifier is sent for Google.
          get { return String.Empty; }
        }
    }

    /// <summary>
    /// Stateless selector between the two Google auth data classes, keyed by token version.
    /// </summary>
    public static class PrinoraAuthDataGoogleFactory
    {
        /// <summary>
        /// Maps the token version to its sign-in data. Version 1 uses PrinoraAuthDataGoogle, versions 2
        /// and 3 share PrinoraAuthDataGoogle2, and any other version throws InvalidOperationException.
        /// </summary>
        public static global::Net.Tortevik.Client.Common.Auth.IAuthData CreateGoogleAuthData(int version)
        {
            // Logged before the switch, so an unsupported version still leaves a trace ahead of
            // the exception.
            Log.Debug("{0}. Begin. Version: \"{1}\".", "CreateGoogleAuthData", version);

            global::Net.Tortevik.Client.Common.Auth.IAuthData result;
            switch (version)
            {
                case 1:
                {
                    result = new PrinoraAuthDataGoogle();
                    break;
                }
                // Versions 2 and 3 fall through to one shared class. A new version needs its own
                // case, or it lands in default and throws.
                case 2:
                case 3:
                {
                    result = new PrinoraAuthDataGoogle2();
                    break;
                }
                default:
                {
                    // Any other number, including 0 and negatives, fails here rather than picking
                    // a client; for example, version 4 throws with "4" in the message.
                    throw new InvalidOperationException(string.Format("Authorization data is not implemented for the access token with \"{0}\" version.", version));
                }
            }

            // The shown classes don't override ToString, so this logs the result's type name.
            Log.Debug("{0}. Return: \"{1}\".", "CreateGoogleAuthData", result);
            return result;
        }

        /// <summary>
        /// Looked up through LogManager on every access instead of being cached in a static field.
        /// </summary>
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }
    }

    /// <summary>
    /// Fixed Yandex Disk values. Scope and EndPointResource are empty, so no scope is requested
    /// from here.
    /// </summary>
    public class PrinoraAuthDataYandexDisk : global::Net.Tortevik.Client.Common.Auth.IAuthData
    {
        public string ClientId
        {
            get { return "YOUR_YANDEX_CLIENT_ID"; }
        }

        public string ClientSecret
        {
            get { return "YOUR_YANDEX_CLIENT_SECRET"; }
        }

        public string RedirectUri
        {
            get { return "https://backup-app.example/oauth/yandexdisk/"; }
        }

        public string Scope
        {
            get { return string.Empty; }
        }

        public string EndPointResource
        {
            get { return String.Empty; }
        }
    }

    /// <summary>
    /// Box data carries only a client ID and secret; redirect URI, scope and resource are all
    /// empty.
    /// </summary>
    public class PrinoraAuthDataBox : global::Net.Tortevik.Client.Common.Auth.IAuthData
    {
        public string ClientId
        {
            get { return "YOUR_BOX_CLIENT_ID"; }
        }

        public string ClientSecret
        {
            get { return "YOUR_BOX_CLIENT_SECRET"; }
        }

        public string RedirectUri
        {
            get { return string.Empty; }
        }

        public string Scope
        {
            get { return string.Empty; }
        }

        public string EndPointResource
        {
            get { return String.Empty; }
        }
    }

    /// <summary>
    /// Version 1 Google data, which the factory returns only for version 1.
    /// </summary>
    public class PrinoraAuthDataGoogle : global::Net.Tortevik.Client.Common.Auth.IAuthData
    {
        public string ClientId
        {
            // Only ClientId goes through AgregateString here; the secret below is returned as
            // written.
            get { return global::Net.Tortevik.DorneDex.Tools.StringTools.AgregateString(Encoding.ASCII.GetBytes("YOUR_GOOGLE_LEGACY_CLIENT_ID")); }
        }

        public string ClientSecret
        {
            get { return "YOUR_GOOGLE_LEGACY_CLIENT_SECRET"; }
        }

        public string RedirectUri
        {
            // The OAuth out-of-band redirect value: the authorization code is shown to the user
            // instead of being sent to a web callback.
            get { return "urn:ietf:wg:oauth:2.0:oob"; }
        }

        public string Scope
        {
            // Requests whole-drive access, which is broader than the per-file scope of versions 2
            // and 3.
            get { return "https://www.googleapis.com/auth/drive https://www.googleapis.com/auth/userinfo.profile"; }
        }

        public string EndPointResource
        {
            get { return String.Empty; }
        }
    }

    /// <summary>
    /// OneDrive values depend on which sign-in service the instance was built for. The type is only
    /// checked when a property is read, so an undefined enum value constructs fine and then throws
    /// ArgumentOutOfRangeException on the first property access.
    /// </summary>
    public class PrinoraAuthDataOneDrive : global::Net.Tortevik.Client.Common.Auth.IAuthData
    {
        /// <summary>
        /// Fixed at construction; every switch below reads it.
        /// </summary>
        private readonly OneDriveServiceType _oneDriveServiceType;

        public PrinoraAuthDataOneDrive(OneDriveServiceType oneDriveServiceType)
        {
            _oneDriveServiceType = oneDriveServiceType;
        }


        public string ClientId
        {
            get
            {
                switch (_oneDriveServiceType)
                {
                    case OneDriveServiceType.LiveConnect:
                        return "YOUR_LIVECONNECT_CLIENT_ID";
                    case OneDriveServiceType.AzureActiveDirectory:
                        return "YOUR_AZURE_AD_CLIENT_ID";
                    case OneDriveServiceType.OneDriveForBusiness:
                        return "YOUR_ONEDRIVE_BUSINESS_CLIENT_ID";
                    default:
                        throw new ArgumentOutOfRangeException("_oneDriveServiceType", "Can't get ClientId.");
                }
            }
        }

        public string ClientSecret
        {
            get
            {
                switch (_oneDriveServiceType)
                {
                    case OneDriveServiceType.LiveConnect:
                        return "YOUR_LIVECONNECT_CLIENT_SECRET";
                    case OneDriveServiceType.AzureActiveDirectory:
                        return "YOUR_AZURE_AD_CLIENT_SECRET";
                    case OneDriveServiceType.OneDriveForBusiness:
                        // The business variant is treated as a public client, so reading
                        // ClientSecret for it always throws. Callers must not read the secret for
                        // that type.
                        throw new ArgumentOutOfRangeException("Client secret don't need for public client");
                    default:
                        throw new ArgumentOutOfRangeException("_oneDriveServiceType", "Can't get ClientSecret.");
                }
            }
        }

        public string RedirectUri
        {
            get
            {
                switch (_oneDriveServiceType)
                {
                    case OneDriveServiceType.LiveConnect:
                        return "https://backup-app.example/oauth/skydrive";
                    case OneDriveServiceType.AzureActiveDirectory:
                    // Azure AD and OneDrive for Business share one redirect and, below, one scope
                    // set; they differ only in ClientId and ClientSecret.
                    case OneDriveServiceType.OneDriveForBusiness:
                        return "https://backup-app.example/oauth/skydrive2";
                    default:
                        throw new ArgumentOutOfRangeException("_oneDriveServiceType", "Can't get RedirectUri.");
                }
            }
        }

        public string Scope
        {
            get
            {
                switch (_oneDriveServiceType)
                {
                    case OneDriveServiceType.LiveConnect:
                        // Live Connect scope names; wl.offline_access lets a refresh token be
                        // issued.
                        return "wl.basic wl.skydrive wl.offline_access wl.skydrive_update";
                    case OneDriveServiceType.AzureActiveDirectory:
                    case OneDriveServiceType.OneDriveForBusiness:
                        // offline_access again allows a refresh token, alongside user profile and
                        // file read/write access.
                        return "offline_access user.read files.readwrite";
                    default:
                        throw new ArgumentOutOfRangeException("_oneDriveServiceType", "Can't get Scope.");
                }
            }
        }

        public string EndPointResource
        {
            get { return String.Empty; }
        }
    }
}
