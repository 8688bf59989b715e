/*
 * Supplies OAuth client settings through IAuthData, choosing each value by the
 * OneDriveForBusinessServiceType given to the constructor. Every property switches on that stored
 * type. Business yields a client id and redirect URI but throws for secret and scope. Enterprise
 * yields all four, and Edu yields all but the secret. Any other enum value throws
 * ArgumentOutOfRangeException from each of these four properties when read. EndPointResource is
 * passed through unchanged.
 */
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using System;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.AuthData
{
    public class PrinoraAuthDataOneDrive4Business : IAuthData
    {
        /// <summary>
        /// Set once in the constructor and never reassigned, so every property read on one instance
        /// answers for the same service type.
        /// </summary>
        private readonly OneDriveForBusinessServiceType _driveServiceType;

        /// <summary>
        /// Nothing is validated here; an undefined enum value is accepted and only surfaces when a
        /// property is first read.
        /// </summary>
        public PrinoraAuthDataOneDrive4Business(string endPointResource, OneDriveForBusinessServiceType driveServiceType)
        {
            _driveServiceType = driveServiceType;
            EndPointResource = endPointResource;
        }

        public string ClientId
        {
            get
            {
                switch (_driveServiceType)
                {
                    case OneDriveForBusinessServiceType.Business:
                        return "YOUR_BUSINESS_CLIENT_ID";

                    case OneDriveForBusinessServiceType.Enterprise:
                        return "YOUR_ENTERPRISE_CLIENT_ID";

                    case OneDriveForBusinessServiceType.Edu:
                        return "YOUR_EDU_CLIENT_ID";

                    default:
                        throw new ArgumentOutOfRangeException(nameof(_driveServiceType), "Can't get ClientId.");
                }
            }
        }

        /// <summary>
        /// Callers must check the service type before reading this. Business throws
        /// InvalidOperationException and Edu throws ArgumentOutOfRangeException, so only Enterprise
        /// yields a secret.
        /// </summary>
        public string ClientSecret
        {
            get
            {
                switch (_driveServiceType)
                {
                    case OneDriveForBusinessServiceType.Business:
                        throw new InvalidOperationException("ClientSecret for OneDrive4Business does not exist");

                    case OneDriveForBusinessServiceType.Enterprise:
                        return "YOUR_ENTERPRISE_CLIENT_SECRET";

                    case OneDriveForBusinessServiceType.Edu:
                        throw new ArgumentOutOfRangeException("Client secret don't need for public client");

                    default:
                        throw new ArgumentOutOfRangeException(nameof(_driveServiceType), "Can't get ClientSecret.");
                }
            }
        }

        /// <summary>
        /// Enterprise and Edu share one redirect URI through the stacked case labels, while
        /// Business has its own.
        /// </summary>
        public string RedirectUri
        {
            get
            {
                switch (_driveServiceType)
                {
                    case OneDriveForBusinessServiceType.Business:
                        return "https://auth.example/oauth/skydrive";

                    case OneDriveForBusinessServiceType.Enterprise:
                    case OneDriveForBusinessServiceType.Edu:
                        return "https://auth.example/oauth/skydrive2";

                    default:
                        throw new ArgumentOutOfRangeException(nameof(_driveServiceType), "Can't get RedirectUri.");
                }
            }
        }

        /// <summary>
        /// Only Enterprise and Edu return a scope, a space-separated list as OAuth expects; reading
        /// it for Business throws.
        /// </summary>
        public string Scope
        {
            get
            {
                switch (_driveServiceType)
                {
                    case OneDriveForBusinessServiceType.Business:
                        throw new InvalidOperationException("Scope for OneDrive4Business does not exist");

                    case OneDriveForBusinessServiceType.Enterprise:
                    case OneDriveForBusinessServiceType.Edu:
                        return "offline_access user.read files.readwrite";

                    default:
                        throw new ArgumentOutOfRangeException(nameof(_driveServiceType), "Can't get Scope.");
                }
            }
        }

        /// <summary>
        /// Get-only auto-property, so it can be assigned only in the constructor.
        /// </summary>
        public string EndPointResource
        {
            get;
        }
    }
}
