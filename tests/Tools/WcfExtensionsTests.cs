/*
 * Checks that cancelling the token given to WcfExtensions.UsingA aborts the channel whose call is
 * running and that the caller's task then fails with OperationCanceledException. A
 * CommunicationObject double blocks in Call until its OnAbort sets an event, then throws as an
 * aborted WCF channel would.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Xunit;

namespace Tests.Tools
{
	public class WcfExtensionsTests
	{
		// A channel whose call runs until the channel is aborted, as a WCF call does.
		private sealed class RunningCallChannel : CommunicationObject
		{
			public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
			public readonly ManualResetEventSlim Aborted = new ManualResetEventSlim();

			public void Call()
			{
				Started.Set();
				// The ten-second limit keeps a missing abort from hanging the test; on timeout
				// Call just returns.
				if (Aborted.Wait(TimeSpan.FromSeconds(10)))
					throw new CommunicationObjectAbortedException();
			}

			protected override void OnAbort() => Aborted.Set();
			protected override TimeSpan DefaultCloseTimeout => TimeSpan.Zero;
			protected override TimeSpan DefaultOpenTimeout => TimeSpan.Zero;
			protected override void OnOpen(TimeSpan timeout) { }
			protected override void OnClose(TimeSpan timeout) { }
			protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
			protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
			protected override void OnEndOpen(IAsyncResult result) { }
			protected override void OnEndClose(IAsyncResult result) { }
		}

		[Fact]
		public void Cancel_AbortsTheRunningCall_AndTheCallerSeesTheCancellation()
		{
			var channel = new RunningCallChannel();
			channel.Open();
			using (var cts = new CancellationTokenSource())
			{
				var call = Task.Run(() => WcfExtensions.UsingA(() => channel, c => c.Call(), cts.Token));
				// Waiting for Started makes Cancel hit a call that is already in progress.
				Assert.True(channel.Started.Wait(TimeSpan.FromSeconds(10)));

				// Cancel runs registered callbacks on this thread, so the abort has already
				// happened when it returns.
				Assert.Null(Record.Exception(() => cts.Cancel()));

				Assert.True(channel.Aborted.IsSet);
				Assert.Throws<OperationCanceledException>(() => call.GetAwaiter().GetResult());
			}
		}
	}
}
