using System;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Job.Cli;
using Xunit;

namespace DorneDex.Tests.Service
{
	public class ProgramCommonTests
	{
		/// <summary>
		/// Option names match without case, as "-name value" or "-name=value". When the next
		/// argument is another option, it is not taken as the value, and the default "" comes back.
		/// </summary>
		[Theory]
		[InlineData(new[] { "-console", "-ConfigurePath", "/tmp/a.xml" }, "/tmp/a.xml")]
		[InlineData(new[] { "-configurepath=/tmp/b.xml" }, "/tmp/b.xml")]
		[InlineData(new[] { "-ConfigurePath", "-console" }, "")]
		[InlineData(new[] { "-console" }, "")]
		public void StringOption(string[] args, string expected)
		{
			Assert.Equal(expected, ProgramCommon.GetStringArgument(args, "-ConfigurePath", string.Empty));
		}

		/// <summary>
		/// Bool options read "-name value" or "-name:value". A bare flag followed by another option
		/// counts as true. An absent option gives null.
		/// </summary>
		[Theory]
		[InlineData(new[] { "-isServiceLocal", "false" }, false)]
		[InlineData(new[] { "-isServiceLocal:true" }, true)]
		[InlineData(new[] { "-isServiceLocal", "-console" }, true)]
		[InlineData(new[] { "-console" }, null)]
		public void BoolOption(string[] args, bool? expected)
		{
			Assert.Equal(expected, ProgramCommon.GetBoolArgument(args, "-isServiceLocal"));
		}

		/// <summary>
		/// Null values and false or null flags are left out, and a true flag appears bare. A value
		/// with spaces or quotes is quoted, inner quotes become \" and a trailing backslash is
		/// doubled: C:\Backup dir\ becomes "C:\Backup dir\\".
		/// </summary>
		[Theory]
		[InlineData(ProcessAction.DownloadDatabaseBackup, 12L, true, "-downloadDatabaseBackup -processId p1 -backupObjectId 12 -keepLocal")]
		[InlineData(ProcessAction.DownloadFolderBackup, null, false, "-downloadFolderBackup -processId p1")]
		[InlineData(ProcessAction.TestWorkingDir, @"C:\Backup dir\", null, @"-testWorkingDir -processId p1 -backupObjectId ""C:\Backup dir\\""")]
		[InlineData(ProcessAction.TestWorkingDir, "say \"hi\"", null, @"-testWorkingDir -processId p1 -backupObjectId ""say \""hi\""""")]
		public void TheServiceStartsACommandByTheKeyTheCommandLineDefines(ProcessAction action, object value, bool? flag, string expected)
		{
			var options = new Dictionary<string, object> { { "-backupObjectId", value }, { "-keepLocal", flag } };

			Assert.Equal(expected, ProgramCommon.BuildCommandLine(action, "p1", options));
			// An action with no key defined for it throws.
			Assert.Throws<NotSupportedException>(() => ProgramCommon.BuildCommandLine(ProcessAction.Install, "p1"));
		}
	}
}
