/*
 * Pairs a found destination file with the folder that holds it; both are set once, at
 * construction.
 */
using JetBrains.Annotations;

namespace Net.Tortevik.DorneDex.Destination.Core
{
	public sealed class DestinationFileSearchInfo
	{
		#region Constructors and Destructor

		/// <summary>
		/// The annotations only guide analysis tools; the arguments are stored without any check.
		/// </summary>
		public DestinationFileSearchInfo( [NotNull] IDestinationFolderInfo folder, [NotNull] IDestinationFileInfo file )
		{
			this.Folder = folder;
			File = file;
		}

		#endregion Constructors and Destructors

		#region Properties

		public IDestinationFolderInfo Folder { get; }
		public IDestinationFileInfo File { get; }

		#endregion Properties
	}
}
