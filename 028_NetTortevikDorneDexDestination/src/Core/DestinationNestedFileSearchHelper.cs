/*
 * Collects files that match a mask from a destination folder and pairs each file with the folder
 * it was found in. With subfolder search on, it walks the folder tree breadth-first using a queue.
 * For each folder it asks the file handler once for matching files and once for all subfolders. It
 * also counts the folders it visits for the closing log entry. Otherwise only the root folder is
 * searched.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Destination.Core
{
	public static class DestinationNestedFileSearchHelper
	{
		#region Properties

		/// <summary>
		/// The logger is looked up again on every access.
		/// </summary>
		private static NLog.Logger Log => LogManager.GetCurrentClassLogger( );

		#endregion Properties

		#region Methods

		public static DestinationFileSearchInfo[] SearchFiles( IFileHandler fileHandler, IDestinationFolderInfo rootFolder,
			string mask, bool searchInSubfolders )
		{
			Log.Debug( "{0}. Begin. RootFolder: \"{1}\"; Mask: \"{2}\"; SearchInSubfolders: \"{3}\".",
				nameof( SearchFiles ), rootFolder?.Path, mask, searchInSubfolders );

			DestinationFileSearchInfo[] results;
			if ( searchInSubfolders )
			{
				Log.Core.ILogger logger = fileHandler.Destination.Logger;
				logger.LogDebug( "Dst_FileSearchInSubfolders2", "Folder", rootFolder.Path, "SearchMask", mask );

				var files = new List<DestinationFileSearchInfo>( );

				var queue = new Queue<IDestinationFolderInfo>( );
				queue.Enqueue( rootFolder );

				var folderCount = 0;

				using ( new Log.Core.Log.JobLogSilencer( logger, Severity.Warning ) )
				{
					while ( queue.Count > 0 )
					{
						// Dequeuing gives breadth-first order. For a root A with children B and C,
						// and B's child B1, the folders are visited as A, B, C, B1.
						IDestinationFolderInfo folder = queue.Dequeue( );
						folderCount++;

						foreach ( IDestinationFileInfo file in fileHandler.Search( folder, mask, DestinationItemType.File )
							 .OfType<IDestinationFileInfo>( ) )
						{
							files.Add( new DestinationFileSearchInfo( folder, file ) );
						}

						// Subfolders are listed with "*" rather than the mask, so folders whose
						// names do not match are still searched.
						foreach ( IDestinationFolderInfo subfolder in fileHandler.Search( folder, "*", DestinationItemType.Folder )
							 .OfType<IDestinationFolderInfo>( ) )
						{
							queue.Enqueue( subfolder );
						}
					}
				}

				results = files.ToArray( );

				logger.LogDebug( "Dst_FileSearchFound2", "FileCount", results.Length.ToString( ),
					"FolderCount", folderCount.ToString( ) );
			}
			else
			{
				// Only the root folder is searched, and every result records the root as its
				// folder.
				results = fileHandler.Search( rootFolder, mask, DestinationItemType.File )
					 .OfType<IDestinationFileInfo>( )
					 .Select( file => new DestinationFileSearchInfo( rootFolder, file ) )
					 .ToArray( );
			}

			Log.Debug( "{0}. Return. Count: \"{1}\".", nameof( SearchFiles ), results.Length );
			return results;
		}

		#endregion Methods
	}
}
