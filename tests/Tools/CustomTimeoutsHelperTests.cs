using System;
using System.IO;
using Net.Tortevik.DorneDex.Tools.Timeouts;
using Xunit;

namespace Tests.Tools
{
	public class CustomTimeoutsHelperTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "fd-timeouts-" + Guid.NewGuid().ToString("N"));

		public CustomTimeoutsHelperTests()
		{
			Directory.CreateDirectory(Path.Combine(_dir, "Service"));
			// The helper reads Service/Timeouts.xml under the folder it is given. Bad holds text
			// that is not a number.
			File.WriteAllText(Path.Combine(_dir, "Service", "Timeouts.xml"),
				"<TimeoutConfiguration><Wcf><Send>90</Send><Bad>soon</Bad></Wcf></TimeoutConfiguration>");
		}

		public void Dispose() => Directory.Delete(_dir, true);

		[Theory]
		[InlineData("Send", true, 90)]
		[InlineData("Missing", false, 0)]
		[InlineData("Bad", false, 0)]
		public void TryGetTimeSpan_ReadsSecondsFromTheServiceTimeoutsFile(string node, bool found, int seconds)
		{
			var helper = new CustomTimeoutsHelper(_dir);
			var path = CustomTimeoutsHelper.CombineNodes(CustomTimeoutsHelper.TimeoutConfigurationNode, "Wcf", node);

			Assert.Equal(found, helper.TryGetTimeSpan(path, out var timeout));
			// A failed lookup leaves the timeout at TimeSpan.Zero.
			Assert.Equal(TimeSpan.FromSeconds(seconds), timeout);
		}

		[Fact]
		public void TryGet_WithoutTheFile_FindsNothing()
		{
			var helper = new CustomTimeoutsHelper(Path.Combine(_dir, "none"));

			Assert.False(helper.TryGet("TimeoutConfiguration/Wcf/Send", out int _));
			// A missing file gives false, not an exception. An empty folder path throws.
			Assert.Throws<ArgumentNullException>(() => new CustomTimeoutsHelper(""));
		}
	}
}
