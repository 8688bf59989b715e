using System.Collections.Concurrent;
using PRINORA.Channel.Contract.OperationContract;
using Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp;
using Xunit;

namespace Tests.Service.Desktop
{
	/// <summary>
	/// A restore's overall progress as the service keeps it for the desktop apps (038 DesktopCallbak,
	/// what LoadRestoreState answers): download, decompression and restore each take a third.
	/// </summary>
	public class RestoreProgressTests
	{
		[Fact]
		public void TheRestoreItself_FillsTheLastThird()
		{
			var callback = new DesktopCallbak(new ConcurrentDictionary<string, ICallbackDesktopAppService>());
			callback.StartRestore(5);
			callback.DecompressEnd(5);
			callback.ProgressRestore(5, 100);
			Assert.InRange(callback.StateRestore[5], 66, 100);
		}
	}
}
