using System.Globalization;
using System.IO;
using System.Threading;
using Net.Tortevik.DorneDex.Log.Utils;
using Xunit;

namespace Tests.Log
{
	public class FileLogExtTests
	{
		/// <summary>
		/// -1 gives "unknow" as written. Below 1024 the value stays in bytes with a group
		/// separator. 1536 / 1024 = 1.5KB.
		/// </summary>
		[Theory]
		[InlineData(-1L, "unknow")]
		[InlineData(0L, "0B")]
		[InlineData(1023L, "1,023B")]
		[InlineData(1536L, "1.5KB")]
		[InlineData(1048576L, "1MB")]
		[InlineData(1024L * 1024 * 1024 * 10, "10GB")]
		[InlineData(1024L * 1024 * 1024 * 1024 * 3 / 2, "1.5TB")]
		public void FileLengthText_UsesBinaryStepsAndDropsTrailingZeros(long length, string expected)
		{
			// The invariant culture fixes the decimal and group separators the expected strings
			// use.
			using (new Culture(CultureInfo.InvariantCulture))
				Assert.Equal(expected, FileLogExt.GetFileLengthText(length));
		}

		[Fact]
		public void VolumesLogString_ListsNameAndSizeOfEachVolume()
		{
			var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
			try
			{
				File.WriteAllBytes(Path.Combine(dir.FullName, "a.zip"), new byte[2048]);
				File.WriteAllBytes(Path.Combine(dir.FullName, "b.zip"), new byte[10]);
				var one = new[] { new FileInfo(Path.Combine(dir.FullName, "a.zip")) };
				var two = new[] { one[0], new FileInfo(Path.Combine(dir.FullName, "b.zip")) };
				using (new Culture(CultureInfo.InvariantCulture))
				{
					// No volumes give an empty string, not "()".
					Assert.Equal(string.Empty, FileLogExt.GetVolumesLogString(new FileInfo[0]));
					// 2048 bytes read as 2KB.
					Assert.Equal("(a.zip : 2KB)", FileLogExt.GetVolumesLogString(one));
					Assert.Equal("(a.zip : 2KB), (b.zip : 10B)", FileLogExt.GetVolumesLogString(two));
					Assert.Equal("(a.zip), (b.zip)", FileLogExt.GetFilesLogString(two));
				}
			}
			finally
			{
				dir.Delete(true);
			}
		}

		private sealed class Culture : System.IDisposable
		{
			/// <summary>
			/// The culture in place before the test is put back on Dispose.
			/// </summary>
			private readonly CultureInfo _old = Thread.CurrentThread.CurrentCulture;

			public Culture(CultureInfo culture) => Thread.CurrentThread.CurrentCulture = culture;

			public void Dispose() => Thread.CurrentThread.CurrentCulture = _old;
		}
	}
}
