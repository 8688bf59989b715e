using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.Client.OneDrive;
using Net.Tortevik.Client.OneDrive.Business.Interaction;
using Net.Tortevik.Client.OneDrive.Business.Model;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Business
{
	/// <summary>
	/// The Live Connect calls of the OneDrive file handler: folders and files are found by name
	/// (case-insensitive, as the drive's names are) among a folder's items.
	/// </summary>
	public static class OneDriveHelper
	{
		public const string FileType = "file";
		public const string FolderType = "folder";

		public static OneDriveFolderInfo GetRootFolder(OneDriveClient client)
		{
			return new OneDriveFolderInfo(client.Execute(new OneDriveItemInfoRequest(OneDriveItemInfoRequest.RootFolderId)).Data);
		}

		/// <summary>The file of that id; null when there is none or the id is a folder's.</summary>
		public static OneDriveFileInfo GetFileById(OneDriveClient client, string id)
		{
			try
			{
				var item = client.Execute(new OneDriveItemInfoRequest(id)).Data;
				return item?.Type == FileType ? new OneDriveFileInfo(item) : null;
			}
			catch (InteractionException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
			{
				return null;
			}
		}

		public static IEnumerable<OneDriveFileItemInfo> GetFiles(OneDriveClient client, string folderId, Func<OneDriveFileItemInfo, bool> predicate)
		{
			return client.Execute(new OneDriveFolderItemsRequest(folderId)).Data.Data.Where(predicate ?? (x => true)).ToArray();
		}

		/// <summary>
		/// Searches the whole drive for the mask's literal parts (the service searches by words); the
		/// caller's predicate and mask narrow the hits.
		/// </summary>
		public static IEnumerable<OneDriveFileItemInfo> SearchFileItems(OneDriveClient client, string mask, Func<OneDriveFileItemInfo, bool> predicate)
		{
			var query = string.Join(" ", (mask ?? string.Empty).Split(new[] { '*', '?' }, StringSplitOptions.RemoveEmptyEntries)).Trim();
			return client.Execute(new OneDriveSearchRequest(query)).Data.Data.Where(predicate ?? (x => true)).ToArray();
		}

		public static OneDriveFolderInfo GetFolder(OneDriveClient client, OneDriveFolderInfo folder, string name)
		{
			var item = GetFiles(client, folder.ServiceFolderInfo.Id, x => x.Type == FolderType && NameEquals(x.Name, name)).FirstOrDefault();
			return item == null ? null : new OneDriveFolderInfo(item, folder);
		}

		/// <summary>The folder at the names' path under the root; null when one is missing.</summary>
		public static OneDriveFolderInfo GetFolder(OneDriveClient client, OneDriveFolderInfo root, string[] names)
		{
			var folder = root;
			foreach (var name in names)
			{
				folder = GetFolder(client, folder, name);
				if (folder == null)
				{
					return null;
				}
			}
			return folder;
		}

		public static OneDriveFolderInfo CreateFolder(OneDriveClient client, OneDriveFolderInfo folder, string name)
		{
			return new OneDriveFolderInfo(client.Execute(new OneDriveFolderCreateRequest(folder.ServiceFolderInfo.Id, name)).Data, folder);
		}

		/// <summary>
		/// Creates the folders of the names' path under the root; with useExisting, folders that are
		/// already there are taken as they are, else each one is created.
		/// </summary>
		public static OneDriveFolderInfo CreateFolder(OneDriveClient client, OneDriveFolderInfo root, string[] names, bool useExisting)
		{
			var folder = root;
			foreach (var name in names)
			{
				folder = (useExisting ? GetFolder(client, folder, name) : null) ?? CreateFolder(client, folder, name);
			}
			return folder;
		}

		public static OneDriveFileInfo GetFile(OneDriveClient client, OneDriveFolderInfo folder, string fileName)
		{
			var item = GetFiles(client, folder.ServiceFolderInfo.Id, x => x.Type == FileType && NameEquals(x.Name, fileName)).FirstOrDefault();
			return item == null ? null : new OneDriveFileInfo(item);
		}

		private static bool NameEquals(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
