using System;
using System.IO;
using System.Linq;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Xunit;

namespace Tests.Destinations
{
	/// <summary>
	/// What a job does with a destination that has a server: the settings are stored and read back
	/// as the service does, then a small backup file is stored, listed, read back and deleted.
	/// </summary>
	internal static class DestinationRoundTrip
	{
		public static IDestination Create(short type, IConfiguration settings, IDestinationAccessInfo accessInfo)
		{
			using (var serializer = new XDataSerializer(true))
			{
				var configuration = serializer.ReadDestination(type, null, "Backups", 1,
					serializer.Serialize(settings), serializer.Serialize(accessInfo));
				Assert.Equal(settings.GetType(), configuration.GetType());
				return configuration.CreateDestination();
			}
		}

		public static void Run(IDestination destination)
		{
			var work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DorneDexRt_" + Guid.NewGuid().ToString("N")));
			try
			{
				var local = new FileInfo(Path.Combine(work.FullName, "db.bak"));
				File.WriteAllText(local.FullName, "full backup of db");

				// As a run opens it to upload (SendToDestinations), into a folder that does not exist yet.
				destination.Connection.Open(true, true);
				IFileHandler handler = destination.FileHandler;
				IDestinationFileInfo stored = handler.UploadFile(new LocalFileInfo(local), "db_20261213.bak");
				Assert.Equal(local.Length, stored.Length);

				Assert.Equal(new[] { "db_20261213.bak" }, handler.Search("*.bak", DestinationItemType.File).Select(x => x.Name).ToArray());

				var back = Directory.CreateDirectory(Path.Combine(work.FullName, "back"));
				var found = handler.GetFile(handler.CurrentFolder, "db_20261213.bak");
				using (var download = new FileDownloadToFolderHandler(found, back))
				{
					handler.DownloadFile(download);
				}
				Assert.Equal("full backup of db", File.ReadAllText(Path.Combine(back.FullName, "db_20261213.bak")));

				handler.DeleteFile(found);
				Assert.Null(handler.GetFile(handler.CurrentFolder, "db_20261213.bak"));
				Assert.Empty(handler.Search("*", DestinationItemType.File));
				destination.Connection.Close();
			}
			finally
			{
				work.Delete(true);
			}
		}

		/// <summary>Stores a file of <paramref name="content"/> and reads it back, as a restore does.</summary>
		public static byte[] StoreAndReadBack(IDestination destination, byte[] content)
		{
			var work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DorneDexRt_" + Guid.NewGuid().ToString("N")));
			try
			{
				var local = new FileInfo(Path.Combine(work.FullName, "db.bak"));
				File.WriteAllBytes(local.FullName, content);
				destination.Connection.Open(true, true);
				IFileHandler handler = destination.FileHandler;
				handler.UploadFile(new LocalFileInfo(local), "db.bak");
				var back = work.CreateSubdirectory("back");
				using (var download = new FileDownloadToFolderHandler(handler.GetFile(handler.CurrentFolder, "db.bak"), back))
				{
					handler.DownloadFile(download);
				}
				return File.ReadAllBytes(Path.Combine(back.FullName, "db.bak"));
			}
			finally
			{
				work.Delete(true);
			}
		}

		/// <summary>The destination's connection test, as the apps run it.</summary>
		public static TestResult Test(IDestination destination)
		{
			return destination.Test.Run(null, null);
		}
	}
}
