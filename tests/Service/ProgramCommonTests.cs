using Net.Tortevik.DorneDex.Job.Cli;
using Xunit;

namespace DorneDex.Tests.Service
{
	public class ProgramCommonTests
	{
		[Theory]
		[InlineData(new[] { "-console", "-ConfigurePath", "/tmp/a.xml" }, "/tmp/a.xml")]
		[InlineData(new[] { "-configurepath=/tmp/b.xml" }, "/tmp/b.xml")]
		[InlineData(new[] { "-ConfigurePath", "-console" }, "")]
		[InlineData(new[] { "-console" }, "")]
		public void StringOption(string[] args, string expected)
		{
			Assert.Equal(expected, ProgramCommon.GetStringArgument(args, "-ConfigurePath", string.Empty));
		}

		[Theory]
		[InlineData(new[] { "-isServiceLocal", "false" }, false)]
		[InlineData(new[] { "-isServiceLocal:true" }, true)]
		[InlineData(new[] { "-isServiceLocal", "-console" }, true)]
		[InlineData(new[] { "-console" }, null)]
		public void BoolOption(string[] args, bool? expected)
		{
			Assert.Equal(expected, ProgramCommon.GetBoolArgument(args, "-isServiceLocal"));
		}
	}
}
