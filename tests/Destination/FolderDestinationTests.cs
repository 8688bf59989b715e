using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Core.Upload;
using Net.Tortevik.DorneDex.Destination.Ext;
using Net.Tortevik.DorneDex.Destination.Folder;
using Xunit;

namespace Tests.Destination
{
	/// <summary>
	/// The folder destination as a job gets it: built by its configuration, opened, used through
	/// its file handler; every case works in a folder of its own under the temporary folder.
	/// </summary>
	public sealed class FolderDestinationTests : IDisposable
	{
		private readonly DirectoryInfo _root;

		public FolderDestinationTests()
		{
			_root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DorneDexDst_" + Guid.NewGuid().ToString("N")));
		}

		public void Dispose()
		{
			_root.Delete(true);
		}

		/// <summary>
		/// As the service does: the stored settings and access info are read back into the
		/// configuration of destination type 1, which builds the destination.
		/// </summary>
		private IDestination CreateDestination(string path)
		{
			using (var serializer = new XDataSerializer(true))
			{
				string settings = serializer.Serialize(new FolderConfiguration { Path = path });
				string accessInfo = serializer.Serialize(new FolderAccessInfo { UserName = string.Empty, Password = string.Empty });
				IConfiguration configuration = serializer.ReadDestination(1, null, "Backups", 1, settings, accessInfo);
				Assert.Equal(path, ((FolderConfiguration)configuration).Path);
				return configuration.CreateDestination();
			}
		}

		private LocalFileInfo CreateLocalFile(string name, string content)
		{
			var local = Directory.CreateDirectory(Path.Combine(_root.FullName, "local"));
			var file = new FileInfo(Path.Combine(local.FullName, name));
			File.WriteAllText(file.FullName, content);
			return new LocalFileInfo(file);
		}

		[Fact]
		public void Destination_StoresListsAndDeletesFiles()
		{
			string target = Path.Combine(_root.FullName, "target");
			using (IDestination destination = CreateDestination(target))
			{
				destination.Connection.Open();
				IFileHandler handler = destination.FileHandler;
				var stages = new List<UploadStage>();
				handler.FileUploadProgress += (s, e) => stages.Add(e.UploadStage);

				IDestinationFileInfo stored = handler.UploadFile(CreateLocalFile("db.bak", "full backup"), "db_20261213.bak");
				handler.UploadFile(CreateLocalFile("db.trn", "log backup"));

				Assert.Equal("full backup", File.ReadAllText(Path.Combine(target, "db_20261213.bak")));
				Assert.Equal(11, stored.Length);
				Assert.Equal(UploadStage.Start, stages.First());
				Assert.Equal(UploadStage.Finish, stages.Last());

				string[] listed = handler.Search("*.bak", DestinationItemType.File).Select(x => x.Name).ToArray();
				Assert.Equal(new[] { "db_20261213.bak" }, listed);

				handler.DeleteFile(handler.GetFile(handler.CurrentFolder, "db_20261213.bak"));
				Assert.False(File.Exists(Path.Combine(target, "db_20261213.bak")));
				Assert.Null(handler.GetFile(handler.CurrentFolder, "db_20261213.bak"));
				Assert.Equal(new[] { "db.trn" }, handler.Search("*", DestinationItemType.File).Select(x => x.Name).ToArray());

				destination.Connection.Close();
				Assert.Null(handler.CurrentFolder);
			}
		}

		[Fact]
		public void Upload_ReplacesAnOlderFileOfTheSameName()
		{
			string target = Path.Combine(_root.FullName, "target");
			Directory.CreateDirectory(target);
			File.WriteAllText(Path.Combine(target, "db.bak"), "an older and longer backup");
			using (IDestination destination = CreateDestination(target))
			{
				destination.Connection.Open();
				destination.FileHandler.UploadFile(CreateLocalFile("db.bak", "new"));
			}
			Assert.Equal("new", File.ReadAllText(Path.Combine(target, "db.bak")));
		}

		[Fact]
		public void NestedSearch_FindsFilesInSubfoldersWithTheirFolder()
		{
			string target = Path.Combine(_root.FullName, "target");
			Directory.CreateDirectory(Path.Combine(target, "2026", "12"));
			File.WriteAllText(Path.Combine(target, "a.bak"), "a");
			File.WriteAllText(Path.Combine(target, "2026", "12", "b.bak"), "b");
			File.WriteAllText(Path.Combine(target, "2026", "notes.txt"), "c");
			using (IDestination destination = CreateDestination(target))
			{
				destination.Connection.Open();
				IFileHandler handler = destination.FileHandler;

				var deep = DestinationNestedFileSearchHelper.SearchFiles(handler, handler.CurrentFolder, "*.bak", true);
				var flat = DestinationNestedFileSearchHelper.SearchFiles(handler, handler.CurrentFolder, "*.bak", false);

				Assert.Equal(new[] { "a.bak", "b.bak" }, deep.Select(x => x.File.Name).ToArray());
				Assert.Equal(Path.Combine(target, "2026", "12"), deep[1].Folder.Path);
				Assert.Equal(new[] { "a.bak" }, flat.Select(x => x.File.Name).ToArray());
			}
		}

		[Theory]
		[InlineData("new-folder", true)]
		[InlineData("a-file/below", false)]
		public void TestConnection_OfAFolderThatDoesNotExist(string relativePath, bool canBeCreated)
		{
			File.WriteAllText(Path.Combine(_root.FullName, "a-file"), "not a folder");
			string path = Path.Combine(_root.FullName, relativePath);
			using (IDestination destination = CreateDestination(path))
			{
				TestResult result = destination.Test.Run(new Dictionary<string, string> { { "path", path } }, null);

				if (canBeCreated)
				{
					// A backup would create the folder, so the test does too and writes into it.
					Assert.Equal(TestStatus.Ok, result.Status);
					Assert.Equal(path, result.Data["path"]);
					Assert.True(Directory.Exists(path));
					Assert.Empty(Directory.GetFiles(path));
				}
				else
				{
					Assert.Equal(TestStatus.Failed, result.Status);
					Assert.IsType<DestinationException>(result.Exception);
					Assert.False(string.IsNullOrEmpty(result.Message));
				}
				Assert.False(destination.Connection.IsConnected);
			}
		}

		[Fact]
		public void TestConnection_FailsForAnEmptyPath()
		{
			using (IDestination destination = CreateDestination(string.Empty))
			{
				TestResult result = destination.Test.Run(null, null);

				Assert.Equal(TestStatus.Failed, result.Status);
				Assert.IsType<DestinationException>(result.Exception);
			}
		}

		[Theory]
		[InlineData(true, 3)]
		[InlineData(false, 1)]
		public void InvokeFunction_RetriesOnlyWhatMayBeRetried(bool canRetry, int expectedCalls)
		{
			using (IDestination destination = CreateDestination(_root.FullName))
			{
				int calls = 0;
				Func<string, string> func = x =>
				{
					if (++calls < 3)
						throw new DestinationException(ExceptionInfo.GetEmpty(), "busy", canRetry);
					return x;
				};

				if (canRetry)
				{
					Assert.Equal("done", destination.InvokeFunction(func, "done", e => (DestinationException)e));
				}
				else
				{
					var error = Assert.Throws<DestinationException>(() => destination.InvokeFunction(func, "done", e => new DestinationException(ExceptionInfo.GetEmpty(), "converted", e, false)));
					Assert.Equal("converted", error.Message);
				}
				Assert.Equal(expectedCalls, calls);
			}
		}

		private sealed class ClosingJob : IJobContext
		{
			public string TempFolder => null;
			public ProductInfo ProductInfo => null;
			public Net.Tortevik.DorneDex.Defs.Communication.UserCredentials UserCredentials => null;
			public Net.Tortevik.DorneDex.Log.Core.ProcessCloseCode? ProcessCloseCode => Net.Tortevik.DorneDex.Log.Core.ProcessCloseCode.ServiceStop;
			public void Cancel(Net.Tortevik.DorneDex.Log.Core.ProcessCloseCode code) { }
		}

		[Fact]
		public void InvokeAction_FailingWhileTheJobCloses_Throws()
		{
			using (IDestination destination = CreateDestination(_root.FullName))
			{
				destination.JobContext = new ClosingJob();

				Assert.Throws<DestinationException>(() => destination.InvokeAction(() => throw new DestinationException(ExceptionInfo.GetEmpty(), "busy", true), e => (DestinationException)e));
			}
		}

		[Theory]
		[InlineData(@"\a//b", @"c\", @"\a\b\c")]
		[InlineData("a", "", "a")]
		[InlineData(null, "b/c", @"b\c")]
		public void Combine_JoinsOnEveryDelimiter(string path1, string path2, string expected)
		{
			Assert.Equal(expected, FileHandlerBase.Combine(path1, path2, new[] { '/', '\\' }));
		}

		[Theory]
		[InlineData("*.bak", "db_1.bak", true)]
		[InlineData("*.bak", "db_1.bak.tmp", false)]
		[InlineData("db_?.trn", "db_7.trn", true)]
		[InlineData("db_?.trn", "db_17.trn", false)]
		[InlineData("**", "anything", true)]
		public void FileMask_MatchesWholeNames(string mask, string name, bool matches)
		{
			Assert.Equal(matches, FileHandlerBase.GetFileMaskExpression(mask).IsMatch(name));
		}
	}
}
