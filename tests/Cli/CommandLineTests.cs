using System;
using System.IO;
using Net.Tortevik.DorneDex.Job.Cli;
using Xunit;

namespace Tests.Cli
{
	// Program.Run sets Environment.ExitCode and writes to the console: one at a time.
	[Collection("ProcessService")]
	public class CommandLineTests : IDisposable
	{
		/// <summary>
		/// The console writer is captured to restore it after Run redirects it.
		/// </summary>
		private readonly TextWriter _out = Console.Out;

		public CommandLineTests()
		{
			// ExitCode is process-wide, so every test starts and ends at 0.
			Environment.ExitCode = 0;
		}

		public void Dispose()
		{
			Console.SetOut(_out);
			Environment.ExitCode = 0;
		}

		// Runs the command line as Main does and returns what it printed.
		private static string Run(params string[] args)
		{
			var output = new StringWriter();
			Console.SetOut(output);
			Program.Run(args, true, Guid.NewGuid().ToString());
			// Trim drops the trailing newline of the printed line.
			return output.ToString().Trim();
		}

		[Fact]
		public void Version_PrintsTheLibraryVersion()
		{
			Assert.Equal(typeof(ProgramCommon).Assembly.GetName().Version.ToString(), Run("-version"));
			Assert.Equal(0, Environment.ExitCode);
		}

		/// <summary>
		/// A code with no name is refused with the message quoted as the code writes it.
		/// </summary>
		[Theory]
		[InlineData("0", "ProcessCancel")]
		[InlineData("2", "ServiceStop")]
		[InlineData("9", "Enum arg value not suppoted: -code, 9.")]
		public void DecodeSignal_NamesTheCloseCode(string code, string expected)
		{
			Assert.Equal(expected, Run("-decodeSignal", "-code", code));
		}

		[Fact]
		public void DecodeError_PrintsTheSystemMessage()
		{
			// Keys match regardless of case, and "-code=2" is accepted as well as "-code 2".
			Assert.Equal(new System.ComponentModel.Win32Exception(2).Message, Run("-DECODEERROR", "-code=2"));
		}

		[Fact]
		public void CopyFiles_CopiesAFolderTree_AndStopsOnAnExistingFileWithoutOverwrite()
		{
			var root = Path.Combine(Path.GetTempPath(), "cli-" + Guid.NewGuid().ToString("N"));
			var source = Path.Combine(root, "src");
			var target = Path.Combine(root, "dst");
			Directory.CreateDirectory(Path.Combine(source, "sub"));
			File.WriteAllText(Path.Combine(source, "a.txt"), "a");
			File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
			try
			{
				Run("-copyFiles", "-source", source, "-target", target);
				Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));

				// A second copy without -overwrite throws IOException and sets exit code 1, so the
				// code is reset before the next run.
				Assert.Throws<IOException>(() => Run("-copyFiles", "-source", source, "-target", target));
				Assert.Equal(1, Environment.ExitCode);
				Environment.ExitCode = 0;
				Run("-copyFiles", "-source", source, "-target", target, "-overwrite");
				Assert.Equal(0, Environment.ExitCode);
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void NoArguments_RunNothing()
		{
			Assert.Equal(string.Empty, Run());
			Assert.Equal(0, Environment.ExitCode);
		}

		// Wrong key: refused before any command starts (Main sets the exit code of an interactive run).
		[Theory]
		[InlineData("-bogus")]
		[InlineData("version")]
		public void UnknownKey_IsTheCodesOwnError(string key)
		{
			// "version" without the dash is unknown.
			var error = Assert.Throws<ApplicationException>(() => Run(key));
			Assert.Equal("Invalid command. Key: \"" + key + "\".", error.Message);
		}

		// A command's own argument errors stop it with exit code 1.
		[Theory]
		[InlineData("Required argument error: -code.", "-decodeError")]
		[InlineData("Required argument error: -code.", "-decodeSignal", "-code", "-other")]
		[InlineData("Cast arg error: -code, two, Int32.", "-decodeError", "-code", "two")]
		[InlineData("Required argument error: -target.", "-copyFiles", "-source", "x")]
		public void MissingOrWrongArgument_StopsTheCommand(string message, params string[] args)
		{
			var error = Assert.Throws<ArgumentException>(() => Run(args));
			Assert.Equal(message, error.Message);
			Assert.Equal(1, Environment.ExitCode);
		}
	}
}
