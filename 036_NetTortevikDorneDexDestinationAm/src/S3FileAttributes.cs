/*
 * Holds the timestamps reported for an S3 object, filled either from a metadata response or from a
 * listing entry.
 */
using System;
using Amazon.S3.Model;
using JetBrains.Annotations;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl {
    public class S3FileAttributes : IDestinationFileAttributes {
        public S3FileAttributes() {
        }


        public S3FileAttributes([NotNull] GetObjectMetadataResponse response) : this() {
            // Only a last-modified time is read here, so both timestamps take it in local time, or
            // DateTime.MinValue when it is absent.
            var value = response.LastModified?.ToLocalTime() ?? DateTime.MinValue;

            CreatedDateTime = value;
            UpdatedDateTime = value;
        }


        public S3FileAttributes([NotNull] S3Object s3Object) : this() {
            var value = s3Object.LastModified?.ToLocalTime() ?? DateTime.MinValue;

            CreatedDateTime = value;
            UpdatedDateTime = value;
        }


        public DateTime CreatedDateTime { get; set; }
        public DateTime UpdatedDateTime { get; set; }
    }
}
