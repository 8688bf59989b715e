/*
 * Holds created and updated times for a BackBlaze folder entry.
 */
using System;
using Net.Tortevik.Client.BackBlaze.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.BackBlaze.Impl
{
    public class BackBlazeFolderAttributes : IDestinationFolderAttributes
    {
        #region Constructors

        public BackBlazeFolderAttributes()
        {
        }

        public BackBlazeFolderAttributes(IB2FileTimeInfo fileData) : this()
        {
            // Both times come from the single upload timestamp converted to local time, so
            // CreatedDateTime and UpdatedDateTime start out equal.
            CreatedDateTime = fileData.GetUploadedAt().ToLocalTime();
            UpdatedDateTime = fileData.GetUploadedAt().ToLocalTime();
        }

        #endregion Constructors

        #region Properties

        public DateTime CreatedDateTime { get; set; }

        public DateTime UpdatedDateTime { get; set; }

        #endregion Properties
    }
}
