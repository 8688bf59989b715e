using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Net.Tortevik.DorneDex.Messages.Core;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Messages.Data.Job.Transit;
using Net.Tortevik.DorneDex.Messages.Data.Restore;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;
using Xunit;

namespace Tests.Contracts
{
	public class MessageDataTests
	{
		private sealed class RecordingSender : MessageSenderBase
		{
			public Exception Failure;
			public readonly List<IMessage> Sent = new List<IMessage>();

			protected override void OnSend(string agentKey, IMessage message)
			{
				if (Failure != null)
					throw Failure;
				Sent.Add(message);
			}

			protected override void OnSend(string agentKey, IMessage[] messages)
			{
				if (Failure != null)
					throw Failure;
				Sent.AddRange(messages);
			}
		}

		[Fact]
		public void RunJobMessage_TravelsAsJsonInADataMessage_AndReachesTheWebWithGlobalIds()
		{
			var run = new JobRunDataInfo
			{
				MessageType = MessageTypes.RunJob,
				JobId = new JobId(7, 1007),
				JobCredentialsId = new JobCredentialsId(3, 503),
				JobName = "nightly",
				SpecifiedDatabases = new[] { "db1" }
			};
			var sender = new RecordingSender();
			NetKeyActionCompletedEventArgs<IEnumerable<IMessage>> completed = null;
			sender.SendCompleted += (s, e) => completed = e;

			sender.Send("agent", new DataMessage { MessageType = run.MessageType, Data = run.ToString() });

			Assert.Equal(NetActionResult.Success, completed.ActionResult);
			Assert.Equal("agent", completed.AgentKey);
			// The code travels on the envelope; the payload holds only the data members.
			Assert.Equal(MessageTypes.RunJob, sender.Sent.Single().MessageType);
			var received = JobRunDataInfo.CreateInstance(sender.Sent.Single().Data);
			Assert.Equal(0, received.MessageType);
			Assert.Equal(run.JobId, received.JobId);
			Assert.Equal(503L, received.JobCredentialsId.GlobalId);
			var web = received.ToWebDataInfo();
			Assert.Equal(1007, web.JobId);
		}

		[Fact]
		public void Send_CancelledIsNotRetriedNorReported()
		{
			var sender = new RecordingSender { Failure = new OperationCanceledException() };
			var raised = false;
			sender.SendCompleted += (s, e) => raised = true;

			Assert.Throws<OperationCanceledException>(() => sender.Send("agent", new DataMessage()));
			Assert.False(raised);
		}

		[Fact]
		public void SendAsync_FailedTransport_IsReportedAsFailed()
		{
			var sender = new RecordingSender { Failure = new InvalidOperationException("down") };
			var done = new ManualResetEventSlim();
			NetKeyActionCompletedEventArgs<IEnumerable<IMessage>> completed = null;
			sender.SendCompleted += (s, e) => { completed = e; done.Set(); };

			sender.SendAsync("agent", new DataMessage());

			// The send is tried again for about 20 s before it fails.
			Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
			Assert.Equal(NetActionResult.Failed, completed.ActionResult);
			Assert.IsType<InvalidOperationException>(completed.Error.InnerException);
		}

		[Fact]
		public void FailureWithResult_StaysFailed()
		{
			var e = new NetKeyActionCompletedEventArgs<int>("agent", 5, new NetException("down"));

			Assert.Equal(NetActionResult.Failed, e.ActionResult);
			Assert.Equal(5, e.Result);
		}

		[Fact]
		public void Serialization_MapsNullAndEmptyToEachOther()
		{
			Assert.Equal(string.Empty, DataSerialization.Serialize(null));
			Assert.Null(JobShortDataInfo.CreateInstance(string.Empty));
		}

		[Fact]
		public void RestoreMessages_CarryTheirCodes()
		{
			Assert.Equal(MessageTypes.RestoreDatabase, new RestoreDataInfo().MessageType);
			Assert.Equal(MessageTypes.RestoreFolder, new FolderRestoreDataInfo().MessageType);
			Assert.Equal(MessageTypes.CancelRestoreObject, new RestoreCancelDataInfo().MessageType);
		}

		public static IEnumerable<object[]> SameRecord()
		{
			yield return new object[] { new JobId(1, 10), new JobId(1, 99), true };   // local ids decide
			yield return new object[] { new JobId(1, 10), new JobId(2, 10), false };  // different local ids
			yield return new object[] { new JobId(0, 10), new JobId(4, 10), true };   // only the global id on one side
			yield return new object[] { new JobId(0, 10), new JobId(0, 11), false };
			yield return new object[] { new JobId(), JobId.Empty, true };
			yield return new object[] { new JobId(1), new DestinationId(1), false };  // other kind of record
		}

		[Theory]
		[MemberData(nameof(SameRecord))]
		public void DoubleIds_AreEqualWhenTheyNameTheSameRecord(object a, object b, bool expected)
		{
			Assert.Equal(expected, a.Equals(b));
			if (expected)
				Assert.Equal(a.GetHashCode(), b.GetHashCode());
		}

		[Theory]
		[InlineData(null, 0L)]
		[InlineData(42, 42L)]
		[InlineData("17", 17L)]
		public void DoubleId_ConvertsDatabaseValues(object value, long expected)
		{
			Assert.Equal(expected, DoubleId<long>.Convert(value ?? DBNull.Value));
		}
	}
}
