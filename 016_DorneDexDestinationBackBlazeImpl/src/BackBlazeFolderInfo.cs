/*
 * Represents a BackBlaze folder as an IDestinationFolderInfo, built from a path or from listing
 * data that also supplies upload-time attributes. The root folder is modelled as an empty path.
 */
using Net.Tortevik.Client.BackBlaze.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.BackBlaze.Impl
{
    public class BackBlazeFolderInfo : IDestinationFolderInfo
    {
        #region Costructors

        /// <summary>
        /// FolderAttributes stays null when a folder is built from a path alone.
        /// </summary>
        public BackBlazeFolderInfo(string path)
        {
            Path = path;
        }

        public BackBlazeFolderInfo(IB2FileMinInfo info)
        {
            Path = info.FileName;
            FolderAttributes = new BackBlazeFolderAttributes(info);
        }

        #endregion Costructors

        #region Properties

        public DestinationItemType ItemType => DestinationItemType.Folder;

        public IDestinationFolderAttributes FolderAttributes { get; private set; }

        protected string _path;

        public string Path
        {
            get { return _path; }
            protected set
            {
                // Null becomes an empty string, so Path never returns null.
                _path = value ?? string.Empty;

                _name = FileHandlerBase.ExtractFileName(_path, BackBlazeFileHandler.PathSeparators);
            }
        }

        /// <summary>
        /// Name comes from the stored path via System.IO.Path.GetFileName, so "a/b" gives "b",
        /// while "a/b/" and the empty root path both give an empty string.
        /// </summary>
        public string Name => System.IO.Path.GetFileName(_path);

        protected string _name;

        #endregion Properties

        #region Methods

        /// <summary>
        /// The root has an empty path and no attributes.
        /// </summary>
        internal static BackBlazeFolderInfo GetRootFolderInfo()
        {
            return new BackBlazeFolderInfo(string.Empty);
        }

        #endregion Methods
    }
}
