/*
 * Wraps a BackBlaze file entry as an IDestinationFileInfo, built either from a bare name or from
 * listing data that also supplies id, length, attributes and checksum. Setting FullName also
 * recomputes the cached Name, so the two stay in step.
 */
using Net.Tortevik.Client.BackBlaze.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.BackBlaze.Impl
{
    public class BackBlazeFileInfo : IDestinationFileInfo
    {
        #region Constructors

        /// <summary>
        /// Only the name is set here; Id, FileAttributes and Sha1Hash stay null and Length stays
        /// zero.
        /// </summary>
        public BackBlazeFileInfo(string fullName)
        {
            FullName = fullName;
        }

        public BackBlazeFileInfo(IB2FileMinInfo info)
        {
            FullName = info.FileName;
            Id = info.FileId;
            Length = info.Length;
            FileAttributes = new BackBlazeFileAttributes(info);
            Sha1Hash = info.GetCheckSumm();
        }

        #endregion Constructors

        #region Properties

        protected string _fullName;

        public string FullName
        {
            get => _fullName;
            protected set
            {
                // Null is stored as an empty string, so FullName never returns null.
                _fullName = value ?? string.Empty;

                _name = FileHandlerBase.ExtractFileName(value, BackBlazeFileHandler.PathSeparators);
            }
        }

        public IDestinationFileAttributes FileAttributes { get; protected set; }

        public long Length { get; protected set; }

        public string Id { get; protected set; }

        public DestinationItemType ItemType => DestinationItemType.File;

        protected string _name;

        public string Name => _name;

        public string Sha1Hash { get; }

        #endregion Properties
    }
}
