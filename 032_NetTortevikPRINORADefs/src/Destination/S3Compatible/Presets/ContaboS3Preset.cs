/*
 * Supplies fixed S3 settings for one preset type: signature version 4, multipart uploads allowed,
 * payload signing left on, and path-style addressing.
 */
using System;

namespace Net.Tortevik.PRINORA.Defs.Destination.S3Compatible.Presets
{
    internal class ContaboS3Preset : IS3PresetData
    {
        #region IS3PresetData Members

        public S3PresetType Type
        {
            get { return S3PresetType.Contabo; }
        }

        public string EndPoint
        {
            // Null means this preset names no single endpoint; EndPoints below is null too.
            get { return null; }
        }

        public bool? AllowMultipartUpload
        {
            get { return true; }
        }

        public string SignatureVersion
        {
            get { return "4"; }
        }

        public bool? DisableUploadPayloadSigning
        {
            get { return false; }
        }

        public S3AddressingMode? AddressingMode
        {
            // Path-style puts the bucket name in the URL path rather than in the host name.
            get { return S3AddressingMode.PathStyle; }
        }

        public S3EndpointInfo[] EndPoints
        {
            get { return null; }
        }

        #endregion
    }
}
