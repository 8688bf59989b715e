/*
 * Sets a status on cloud destination records from their stored authorization data, in two parallel
 * forms. DestinationDataInfo carries an XML AccessInfo string and receives an ElementInfo with Ok
 * or Error. The typed job destination DTOs receive a DtoElementInfo with Success or Error. Each
 * public Validate dispatches on destination type to a per-provider check, which first requires a
 * non-empty access token. Some providers add a second check: an ExpiresAt value for Dropbox, a
 * token Version of at least 3 for the XML Google Drive form, and the Graph2 API for OneDrive.
 */
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Messages.Data;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Box;
using PRINORA.Channel.Contract.DataContract.Destination.Dropbox;
using PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;
using PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;
using System;
using System.Xml;
using DtoElementInfo = PRINORA.Channel.Contract.DataContract.ElementInfo;
using DtoElementStatus = PRINORA.Channel.Contract.DataContract.ElementStatus;

namespace Net.Tortevik.DorneDex.Context.Context.Data.Validation
{
    public static class DestinationValidator
    {
        /// <summary>
        /// Destination types not listed in the switch return without touching ElementInfo. OneDrive
        /// and OneDrive4Business share one check, and YandexDisk and Box share the generic token
        /// check.
        /// </summary>
        public static void Validate(this DestinationDataInfo value)
        {
            switch (value.DestinationType)
            {
                case DestinationType.DropboxApp:
                    ValidateDropboxDestination(value);
                    break;
                case DestinationType.GoogleDrive:
                    ValidateGoogleDriveDestination(value);
                    break;
                case DestinationType.OneDrive:
                case DestinationType.OneDrive4Business:
                    ValidateOneDriveDestination(value);
                    break;
                case DestinationType.YandexDisk:
                case DestinationType.Box:
                    ValidateOAuthDestination(value);
                    break;
            }
        }

        private static void ValidateDropboxDestination(this DestinationDataInfo value)
        {
            var accessInfo = value.AccessInfo;
            // Empty AccessInfo returns without assigning, so any ElementInfo set earlier is kept.
            // Malformed XML makes LoadXml throw to the caller.
            if (string.IsNullOrEmpty(accessInfo))
            {
                return;
            }
            var doc = new XmlDocument();
            doc.LoadXml(accessInfo);
            // A missing attribute gives null through ?. and counts as not authorized, the same as
            // an empty one.
            var hasAccessToken = !string.IsNullOrEmpty(doc.SelectSingleNode("/DropboxAccessInfo/TokenInfo/@AccessToken")?.Value);
            if (!hasAccessToken)
            {
                value.ElementInfo = new ElementInfo
                {
                    Status = ElementStatus.Error,
                    Message = Strings.Dst_NotAuthorizedMessage,
                };
                return;
            }
            // Any non-empty ExpiresAt passes; the value is not parsed or compared with the current
            // time.
            var expiresAt = doc.SelectSingleNode("/DropboxAccessInfo/TokenInfo/@ExpiresAt")?.Value;
            value.ElementInfo = !string.IsNullOrEmpty(expiresAt)
                ? new ElementInfo {Status = ElementStatus.Ok}
                : new ElementInfo
                {
                    Status = ElementStatus.Error,
                    Message = Strings.Dst_DropboxReauthorizeToNewTokenType,
                };
        }

        private static void ValidateGoogleDriveDestination(this DestinationDataInfo value)
        {
            var accessInfo = value.AccessInfo;
            if (string.IsNullOrEmpty(accessInfo))
            {
                return;
            }
            var doc = new XmlDocument();
            doc.LoadXml(accessInfo);
            var hasAccessToken = !string.IsNullOrEmpty(doc.SelectSingleNode("/DriveAccessInfo/TokenInfo/@AccessToken")?.Value);
            if (!hasAccessToken)
            {
                value.ElementInfo = new ElementInfo
                {
                    Status = ElementStatus.Error,
                    Message = Strings.Dst_NotAuthorizedMessage,
                };
                return;
            }
            // Version 2 leads to the reauthorize error. Version 3 or higher gives Ok.
            var version = doc.SelectSingleNode("/DriveAccessInfo/TokenInfo/@Version")?.Value;
            value.ElementInfo = !NeedToReauthorize(version)
                ? new ElementInfo {Status = ElementStatus.Ok}
                : new ElementInfo
                {
                    Status = ElementStatus.Error,
                    Message = Strings.Dst_GoogleDriveReauthorizeToNewTokenType,
                };

            bool NeedToReauthorize(string versionStr)
            {
                const int threshold = 3;
                // Treats a missing version, or one like "abc", as needing reauthorization, the
                // same as a version below 3.
                return string.IsNullOrEmpty(versionStr) || !int.TryParse(versionStr, out int parsedVersion) || parsedVersion < threshold;
            }
        }

        private static void ValidateOAuthDestination(this DestinationDataInfo value)
        {
            var accessInfo = value.AccessInfo;
            if (string.IsNullOrEmpty(accessInfo))
            {
                return;
            }
            var doc = new XmlDocument();
            doc.LoadXml(accessInfo);
            var hasAccessToken = !string.IsNullOrEmpty(doc.SelectSingleNode("/*/TokenInfo/@AccessToken")?.Value);
            value.ElementInfo = hasAccessToken
                ? new ElementInfo {Status = ElementStatus.Ok}
                : new ElementInfo
                {
                    Status = ElementStatus.Error,
                    Message = Strings.Dst_NotAuthorizedMessage,
                };
        }

        private static void ValidateOneDriveDestination(this DestinationDataInfo value)
        {
            var accessInfo = value.AccessInfo;
            if (string.IsNullOrEmpty(accessInfo))
            {
                return;
            }
            var doc = new XmlDocument();
            doc.LoadXml(accessInfo);
            var hasAccessToken = !string.IsNullOrEmpty(doc.SelectSingleNode("/*/TokenInfo/@AccessToken")?.Value);
            if (!hasAccessToken)
            {
                value.ElementInfo = new ElementInfo
                {
                    Status = ElementStatus.Error,
                    Message = Strings.Dst_NotAuthorizedMessage
                };
                return;
            }
            // ApiType is read from the root element. The comparison ignores case, so "graph2"
            // passes, while a missing attribute gives null and leads to the reauthorize error.
            var apiType = doc.SelectSingleNode("/*/@ApiType")?.Value;
            value.ElementInfo = "Graph2".Equals(apiType, StringComparison.InvariantCultureIgnoreCase)
                ? new ElementInfo {Status = ElementStatus.Ok}
                : new ElementInfo
                {
                    Status = ElementStatus.Error,
                    Message = Strings.Dst_OneDriveReauthorizeToNewApi,
                };
        }

        /// <summary>
        /// Pattern matching on the runtime type: a null value or an unlisted type matches no case
        /// and leaves ElementInfo unchanged.
        /// </summary>
        public static void Validate(this BaseJobDestintionInfo value)
        {
            switch (value)
            {
                case JobDestinationDropboxInfo dropbox:
                    dropbox.ValidateImpl();
                    break;
                case JobDestinationGoogleDriveInfo drive:
                    drive.ValidateImpl();
                    break;
                case JobDestinationBoxInfo box:
                    box.ValidateImpl();
                    break;
                case JobDestinationOneDriveInfo oneDrive:
                    oneDrive.ValidateImpl();
                    break;
                case JobDestinationOneDrive4BusinessInfo oneDrive4Business:
                    oneDrive4Business.ValidateImpl();
                    break;
                case JobDestinationYandexDiskInfoDto yandex:
                    yandex.ValidateImpl();
                    break;
            }
        }

        private static void ValidateImpl(this JobDestinationDropboxInfo value)
        {
            // A null Token short-circuits through ?. and gives the not-authorized error instead of
            // throwing.
            if (string.IsNullOrEmpty(value.Token?.AccessToken))
            {
                value.ElementInfo = new DtoElementInfo
                {
                    Status = DtoElementStatus.Error,
                    Message = Strings.Dst_NotAuthorizedMessage,
                };
                return;
            }
            // Only checks that ExpiresAt is present; its value is not compared to anything.
            value.ElementInfo = value.Token.ExpiresAt != null
                ? GetSuccess()
                : new DtoElementInfo
                {
                    Status = DtoElementStatus.Error,
                    Message = Strings.Dst_DropboxReauthorizeToNewTokenType,
                };
        }

        private static void ValidateImpl(this JobDestinationGoogleDriveInfo value)
        {
            // The typed Google Drive form checks only for a token. Unlike the XML form, it has no
            // version threshold.
            value.ElementInfo = !string.IsNullOrEmpty(value.GoogleDriveAccessInfo?.AccessToken)
                ? GetSuccess()
                : new DtoElementInfo
                {
                    Status = DtoElementStatus.Error,
                    Message = Strings.Dst_NotAuthorizedMessage,
                };
        }

        private static void ValidateImpl(this JobDestinationBoxInfo value)
        {
            value.ElementInfo = !string.IsNullOrEmpty(value.BoxAccessInfo?.AccessToken)
                ? GetSuccess()
                : new DtoElementInfo
                {
                    Status = DtoElementStatus.Error,
                    Message = Strings.Dst_NotAuthorizedMessage,
                };
        }

        private static void ValidateImpl(this JobDestinationOneDriveInfo value)
        {
            if (string.IsNullOrEmpty(value.OneDriveAccessInfo?.AccessToken))
            {
                value.ElementInfo = new DtoElementInfo
                {
                    Status = DtoElementStatus.Error,
                    Message = Strings.Dst_NotAuthorizedMessage,
                };
                return;
            }
            // Any API service type other than Graph2 gets the reauthorize-to-new-API message.
            value.ElementInfo = value.OneDriveAccessInfo.ApiServiceType == OneDriveApiServiceType.Graph2
                ? GetSuccess()
                : new DtoElementInfo
                {
                    Status = DtoElementStatus.Error,
                    Message = Strings.Dst_OneDriveReauthorizeToNewApi,
                };
        }

        private static void ValidateImpl(this JobDestinationOneDrive4BusinessInfo value)
        {
            if (string.IsNullOrEmpty(value.OneDrive4BusinessAccessInfo?.AccessToken))
            {
                value.ElementInfo = new DtoElementInfo
                {
                    Status = DtoElementStatus.Error,
                    Message = Strings.Dst_NotAuthorizedMessage,
                };
                return;
            }
            // Compares against the DTO enum's own Graph2 value, separate from the OneDrive enum
            // above.
            value.ElementInfo = value.OneDrive4BusinessAccessInfo.ApiServiceType == OneDrive4BusinessApiServiceTypeDto.Graph2
                ? GetSuccess()
                : new DtoElementInfo
                {
                    Status = DtoElementStatus.Error,
                    Message = Strings.Dst_OneDriveReauthorizeToNewApi,
                };
        }

        private static void ValidateImpl(this JobDestinationYandexDiskInfoDto value)
        {
            value.ElementInfo = !string.IsNullOrEmpty(value.YandexDiskAccessInfo?.AccessToken)
                ? GetSuccess()
                : new DtoElementInfo
                {
                    Status = DtoElementStatus.Error,
                    Message = Strings.Dst_NotAuthorizedMessage,
                };
        }

        /// <summary>
        /// Returns a new instance on each call, so a caller that changes one ElementInfo does not
        /// affect other destinations.
        /// </summary>
        private static DtoElementInfo GetSuccess() => new DtoElementInfo
        {
            Status = DtoElementStatus.Success,
            Message = null,
        };
    }
}
