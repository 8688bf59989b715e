using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible;
using Net.Tortevik.DorneDex.Destination.Folder;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.PRINORA.Defs.Destination.S3Compatible;
using PRINORA.Channel.Contract.DataContract.Destination;
using Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp;
using Xunit;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;
using DtoElementStatus = PRINORA.Channel.Contract.DataContract.ElementStatus;

namespace Tests.Service.Desktop
{
	/// <summary>
	/// How the desktop service lists a job's destinations: the stored destination (id, name, kind,
	/// state, the preset of an S3-compatible one) and the job's use of it.
	/// </summary>
	public class DestinationShortInfoTests
	{
		/// <summary>
		/// Each stored state maps to the contract's status, with Ok becoming Success.
		/// </summary>
		[Theory]
		[InlineData(ElementStatus.Ok, DtoElementStatus.Success)]
		[InlineData(ElementStatus.Warning, DtoElementStatus.Warning)]
		[InlineData(ElementStatus.Error, DtoElementStatus.Error)]
		public void AJobsDestination_IsListedWithItsStateAndTheJobsUse(ElementStatus state, DtoElementStatus expected)
		{
			var data = new JobDestinationData
			{
				Configuration = new FolderConfiguration { Id = new DestinationId(3), Name = "/srv/backups" },
				JobDestinationInfo = new FolderJobDestinationInfo { Path = "nightly", JobDestinationType = JobDestinationType.Emergency, Ord = 2 }
			};
			// Two rows carry id 3. The one with no state must not hide the checked one, and the
			// state of id 4 must not leak in.
			var stored = new[]
			{
				new DestinationDataInfo { DestinationId = new DestinationId(4), ElementInfo = new ElementInfo { Status = ElementStatus.Ok, Message = "other" } },
				new DestinationDataInfo { DestinationId = new DestinationId(3) },
				new DestinationDataInfo { DestinationId = new DestinationId(3), ElementInfo = new ElementInfo { Status = state, Message = "checked" } }
			};

			var info = data.ToShortInfo(stored);

			Assert.Equal(3, info.Destination.Id);
			Assert.Equal("/srv/backups", info.Destination.Name);
			Assert.Equal(DestinationType.Folder, info.Destination.DestinationType);
			Assert.Equal(expected, info.Destination.ElementInfo.Status);
			Assert.Equal("checked", info.Destination.ElementInfo.Message);
			// Only an S3-compatible destination is tagged, so a folder has no tag.
			Assert.Null(info.Destination.Tag);
			Assert.Equal("nightly", info.JobDestination.Path);
			// The emergency type of the job's use shows up as IsEmergency.
			Assert.True(info.JobDestination.IsEmergency);
			// Ord comes from the job's use of the destination, not from the stored destination.
			Assert.Equal(2, info.Ord);
		}

		[Fact]
		public void AnS3CompatibleDestination_IsTaggedWithItsPreset_AndOneNeverCheckedHasNoState()
		{
			var configuration = new S3CompatibleConfiguration { Id = new DestinationId(5), PresetType = S3PresetType.Wasabi };

			// With no stored rows there is no state, and ElementInfo stays null rather than empty.
			var info = configuration.ToShortInfo(new DestinationDataInfo[0]);

			Assert.Equal(DestinationType.S3Compatible, info.DestinationType);
			// The tag is the preset's enum name.
			Assert.Equal(nameof(S3PresetType.Wasabi), info.Tag);
			Assert.Null(info.ElementInfo);
		}

		[Fact]
		public void AnS3CompatibleDestination_IsSavedByItsOwnHandler()
		{
			var info = new PRINORA.Channel.Contract.DataContract.Destination.S3Compatible.JobDestinationS3CompatibleInfo();

			// An S3-compatible info maps to its own destination type rather than to another S3
			// kind.
			Assert.Equal(DestinationType.S3Compatible, Tortevik.Net.DorneDex.Service.PRINORA.ext.Convectors.ToPrinoraDestinationType(info));
		}
	}
}
