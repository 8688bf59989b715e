/*
 * Wraps Drive requests that find files and folders by id or by name under a parent folder, walk or
 * create folder paths one segment at a time, and build the root folder from the account's about
 * info. Name lookups build a Drive search query on MIME type, exact title, parent id and, when
 * given, the trashed flag, then take the first hit. Folder results keep their parent, so
 * DriveFolderInfo can compute a path from the chain. The path methods call the single-name lookup
 * and create methods in order, each step using the previous result as the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Net.Tortevik.Client.GoogleDrive.Business;
using Net.Tortevik.Client.GoogleDrive.Business.Interaction;
using Net.Tortevik.Client.GoogleDrive.Business.Model;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Destination.Core;
using NLog;
using DorneDex.Destination.GoogleDrive.Impl;
using DriveFile = Net.Tortevik.Client.GoogleDrive.Business.Model.DriveFileInfo;
using DriveFileInfo = DorneDex.Destination.GoogleDrive.Impl.DriveFileInfo;

namespace DorneDex.Destination.GoogleDrive.Business
{
	internal static class DriveHelper
	{
		/// <summary>
		/// Fetches one item by id. An empty id in the response counts as not found and yields null;
		/// folders are wrapped as files too.
		/// </summary>
		public static DriveFileInfo GetDriveFile(DriveClient client, string fileId)
		{
			DriveFileGetRequest request = new DriveFileGetRequest(fileId);
			DriveResponse<DriveFile> response = client.Execute<DriveFile>(request);
			return !String.IsNullOrEmpty(response.Data.Id) ? new DriveFileInfo(response.Data) : null;
		}

		/// <summary>
		/// Finds a non-folder item by exact title among the children of parentFolderInfo. A trashed
		/// value of false (the default) keeps only items not in the trash, true keeps only trashed
		/// ones, and null drops that filter. With several matches, the first one returned is used.
		/// </summary>
		public static DriveFileInfo GetDriveFile(
				DriveClient client,
				DriveFolderInfo parentFolderInfo,
				string name,
				bool? trashed = false)
		{
			StringBuilder q = new StringBuilder("mimeType != 'application/vnd.google-apps.folder'");
			q.AppendFormat(" and title = '{0}' and '{1}' in parents", EscapeQueryValue(name), parentFolderInfo.ServiceFileInfo.Id);
			if(trashed.HasValue) { q.AppendFormat(" and trashed = {0}", trashed.Value.ToString().ToLower()); }

			DriveFileListRequest request = new DriveFileListRequest { Query = q.ToString() };
			DriveFile serviceFileInfo = client.Execute<DriveFileListInfo>(request).Data.Items?.FirstOrDefault();

			return serviceFileInfo != null ? new DriveFileInfo(serviceFileInfo) : null;
		}


		/// <summary>
		/// Walks pathItems from parentFolderInfo, so ["A","B"] finds A under the parent and then B
		/// under A. Returns null at the first missing segment, and the parent itself when pathItems
		/// is empty.
		/// </summary>
		public static DriveFolderInfo GetDriveFolder(
				DriveClient client,
				DriveFolderInfo parentFolderInfo,
				string[] pathItems,
				bool? trashed = false)
		{
			DriveFolderInfo folderInfo = parentFolderInfo;
			foreach(var item in pathItems)
			{
				folderInfo = GetDriveFolder(client, folderInfo, item, trashed);
				if(folderInfo == null) { break; }
			}
			return folderInfo;
		}

		public static DriveFolderInfo GetDriveFolder(DriveClient client, string fileId, params string[] subPath)
		{
			// The subpath is joined only when debug logging is on.
			if(_Log.IsDebugEnabled)
			{
				string subPath1 = subPath == null ? null : String.Join("/", subPath);
				_Log.Debug($"{nameof(GetDriveFolder)}. Begin. FileId: \"{fileId}\"; " + $"SubPath: \"{subPath1}\".");
			}
			DriveFileGetRequest request = new DriveFileGetRequest(fileId);
			_Log.Debug($"{nameof(GetDriveFolder)}. " + $"Execute request: \"{request}\".");
			DriveResponse<DriveFile> response = client.Execute<DriveFile>(request);
			_Log.Debug($"{nameof(GetDriveFolder)}. Folder id: \"{response.Data?.Id}\".");
			DriveFolderInfo folderInfo;

			// Null data and data with no id both count as not found.
			if(String.IsNullOrEmpty(response.Data?.Id)) { folderInfo = null; }
			else
			{
				// An id that resolves to a non-folder is an error, not a miss; the MIME type check
				// ignores case.
				if(!"application/vnd.google-apps.folder".Equals(
								response.Data.MimeType,
								StringComparison.InvariantCultureIgnoreCase))
				{
					throw new DestinationException(
							ExceptionInfo.GetEmpty(),
							String.Format(
									Strings.Dst_ItemNotFolderError3,
									response.Data.Title,
									response.Data.MimeType,
									fileId),
							false);
				}

				// The folder fetched by id gets no parent, so its Path is empty and paths below it
				// are relative to it. Subpath lookups always exclude trashed folders.
				folderInfo = subPath != null && subPath.Any()
									? GetDriveFolder(client, new DriveFolderInfo(response.Data, null), subPath, false)
									: new DriveFolderInfo(response.Data, null);
			}
			_Log.Debug($"{nameof(GetDriveFolder)}. Return: \"{folderInfo}\".");
			return folderInfo;
		}

		/// <summary>
		/// With checkExist, each segment is looked up first. Once one is missing, every deeper
		/// segment is created without a lookup, since nothing can exist under a folder that was
		/// just created. Without checkExist, every segment is created. Returns the last folder, or
		/// null when pathItems is empty.
		/// </summary>
		public static DriveFolderInfo CreateDriveFolder(
				DriveClient client,
				DriveFolderInfo parentFolderInfo,
				string[] pathItems,
				bool checkExist = true)
		{
			DriveFolderInfo currentFolderInfo = parentFolderInfo;
			DriveFolderInfo childFolderInfo = null;
			bool notExist = false;
			foreach(var item in pathItems)
			{
				if(notExist || !checkExist) { childFolderInfo = CreateDriveFolder(client, currentFolderInfo, item); }
				else
				{
					childFolderInfo = GetDriveFolder(client, currentFolderInfo, item, false);
					if(childFolderInfo == null)
					{
						notExist = true;
						childFolderInfo = CreateDriveFolder(client, currentFolderInfo, item);
					}
				}
				currentFolderInfo = childFolderInfo;
			}
			return childFolderInfo;
		}

		/// <summary>
		/// Uses the same query as the file lookup but requires the folder MIME type. The result
		/// keeps parentFolderInfo as its parent.
		/// </summary>
		public static DriveFolderInfo GetDriveFolder(
				DriveClient client,
				DriveFolderInfo parentFolderInfo,
				string name,
				bool? trashed = false)
		{
			StringBuilder q = new StringBuilder();
			q.AppendFormat(
					"mimeType = '{0}' and title = '{1}' and '{2}' in parents",
					"application/vnd.google-apps.folder",
					EscapeQueryValue(name),
					parentFolderInfo.ServiceFileInfo.Id);
			if(trashed.HasValue) { q.AppendFormat(" and trashed = {0}", trashed.Value.ToString().ToLower()); }

			DriveFileListRequest request = new DriveFileListRequest { Query = q.ToString() };
			DriveFile serviceFileInfo = client.Execute<DriveFileListInfo>(request).Data.Items?.FirstOrDefault();

			return serviceFileInfo != null ? new DriveFolderInfo(serviceFileInfo, parentFolderInfo) : null;
		}

		/// <summary>
		/// Always sends a create request; no existing folder of that name is checked for here.
		/// </summary>
		public static DriveFolderInfo CreateDriveFolder(
				DriveClient client,
				DriveFolderInfo parentFolderInfo,
				string name)
		{
			DriveFolderCreateRequest request = new DriveFolderCreateRequest(
					new DriveFolderShortInfo
							{ Title = name, Parents = new List<DriveParentReferenceInfo>(1) { new DriveParentReferenceInfo { Id = parentFolderInfo.ServiceFileInfo.Id } } });

			return new DriveFolderInfo(client.Execute<DriveFile>(request).Data, parentFolderInfo);
		}

		/// <summary>
		/// Gives the root id an empty title and no parent, so its Path is empty and a child's Path
		/// is "/Name".
		/// </summary>
		public static DriveFolderInfo GetDriveRootFolder(DriveClient client)
		{
			DriveAboutInfo about = GetDriveAbout(client);
			return new DriveFolderInfo(
					new DriveFile
							{ Id = about.RootFolderId, MimeType = "application/vnd.google-apps.folder", Title = String.Empty },
					null);
		}

		public static DriveAboutInfo GetDriveAbout(DriveClient client)
		{
			return client.Execute<DriveAboutInfo>(new DriveAboutRequest()).Data;
		}

		/// <summary>
		/// Backslashes are doubled before quotes are escaped; in the other order, the backslash
		/// added before each quote would be doubled too. Example: a'b\c becomes a\'b\\c. Null stays
		/// null.
		/// </summary>
		private static string EscapeQueryValue(string value)
		{
			return value?.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		/// <summary>
		/// Each access asks NLog for the logger again instead of reading a stored field.
		/// </summary>
		private static Logger _Log => LogManager.GetCurrentClassLogger();
	}
}
