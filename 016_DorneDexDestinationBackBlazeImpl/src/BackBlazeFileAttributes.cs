/*
 * Adapts B2 file times to the destination's file attributes.
 */
using System;
using Net.Tortevik.Client.BackBlaze.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.BackBlaze.Impl
{
    public class BackBlazeFileAttributes : IDestinationFileAttributes
    {
        public BackBlazeFileAttributes()
        {
        }

        public BackBlazeFileAttributes(IB2FileTimeInfo fileData)
            : this()
        {
            // Only the upload time is read, so both the created and updated times are that moment
            // converted to local time.
            CreatedDateTime = fileData.GetUploadedAt().ToLocalTime();
            UpdatedDateTime = fileData.GetUploadedAt().ToLocalTime();
        }

        public DateTime CreatedDateTime { get; set; }
        public DateTime UpdatedDateTime { get; set; }
    }
}
