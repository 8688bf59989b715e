using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.Client.OneDrive4Business.Business;
using Net.Tortevik.Client.OneDrive4Business.Business.Interaction;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Business
{
	/// <summary>
	/// The drive API calls of the OneDrive for Business file handler: folders and files are found
	/// by name (case-insensitive) among a folder's children.
	/// </summary>
	public static class OneDrive4BusinessHelper
	{
		public static OneDrive4BusinessFolderInfo GetRootFolder(OneDrive4BusinessClient client)
		{
			return new OneDrive4BusinessFolderInfo(client.Execute(new DriveItemInfoRequest()).Data);
		}

		/// <summary>The file of that id; null when there is none or the id is a folder's.</summary>
		public static OneDrive4BusinessFileInfo GetFileById(OneDrive4BusinessClient client, string id)
		{
			try
			{
				var item = client.Execute(new DriveItemInfoRequest(id)).Data;
				return item?.Type == "file" ? new OneDrive4BusinessFileInfo(item) : null;
			}
			catch (InteractionException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
			{
				return null;
			}
		}

		public static IEnumerable<DriveFileItemInfo> GetFiles(OneDrive4BusinessClient client, string folderId, Func<DriveFileItemInfo, bool> predicate)
		{
			return client.Execute(new DriveFolderItemsRequest(folderId)).Data.Value.Where(predicate ?? (x => true)).ToArray();
		}

		public static OneDrive4BusinessFolderInfo GetFolder(OneDrive4BusinessClient client, OneDrive4BusinessFolderInfo folder, string name)
		{
			var item = GetFiles(client, folder.ServiceFolderInfo.Id, x => x.Type == "folder" && NameEquals(x.Name, name)).FirstOrDefault();
			return item == null ? null : new OneDrive4BusinessFolderInfo(item, folder);
		}

		/// <summary>The folder at the names' path under the root; null when one is missing.</summary>
		public static OneDrive4BusinessFolderInfo GetFolder(OneDrive4BusinessClient client, OneDrive4BusinessFolderInfo root, string[] names)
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

		public static OneDrive4BusinessFolderInfo CreateFolder(OneDrive4BusinessClient client, OneDrive4BusinessFolderInfo folder, string name)
		{
			return new OneDrive4BusinessFolderInfo(client.Execute(new DriveFolderCreateRequest(folder.ServiceFolderInfo.Id, name)).Data, folder);
		}

		/// <summary>
		/// Creates the folders of the names' path under the root; with useExisting, folders that are
		/// already there are taken as they are, else each one is created.
		/// </summary>
		public static OneDrive4BusinessFolderInfo CreateFolder(OneDrive4BusinessClient client, OneDrive4BusinessFolderInfo root, string[] names, bool useExisting)
		{
			var folder = root;
			foreach (var name in names)
			{
				folder = (useExisting ? GetFolder(client, folder, name) : null) ?? CreateFolder(client, folder, name);
			}
			return folder;
		}

		public static OneDrive4BusinessFileInfo GetFile(OneDrive4BusinessClient client, OneDrive4BusinessFolderInfo folder, string fileName)
		{
			var item = GetFiles(client, folder.ServiceFolderInfo.Id, x => x.Type == "file" && NameEquals(x.Name, fileName)).FirstOrDefault();
			return item == null ? null : new OneDrive4BusinessFileInfo(item);
		}

		private static bool NameEquals(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
