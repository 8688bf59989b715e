using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Xunit;
using ContractMethod = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionMethod;
using JobCompressionInfo = Net.Tortevik.DorneDex.Job.Business.Common.Job.CompressionInfo;

namespace Tests.Service.Desktop
{
	/// <summary>
	/// A job's archive settings as the desktop channel carries them (038 Convectors): what
	/// LoadJobSettings gives saves back unchanged, and the 7-Zip choice the job page offers saves.
	/// </summary>
	public class CompressionConvectorsTests
	{
		/// <summary>
		/// The rows cover both methods and both engines, including a zip made by 7-Zip, so no field
		/// can be inferred from another on the way back.
		/// </summary>
		[Theory]
		[InlineData(ArchiveMethod.MZip, ArchiveEngine.EInternal, Xceed.Zip.EncryptionMethod.WinZipAes, CompressionPriority.Normal)]
		[InlineData(ArchiveMethod.MZip, ArchiveEngine.E7Zip, Xceed.Zip.EncryptionMethod.Compatible, CompressionPriority.Idle)]
		[InlineData(ArchiveMethod.M7Zip, ArchiveEngine.E7Zip, Xceed.Zip.EncryptionMethod.WinZipAes, CompressionPriority.AboveNormal)]
		public void AStoredJobsArchiveSettings_SaveBackAsTheyWereLoaded(ArchiveMethod method, ArchiveEngine engine, Xceed.Zip.EncryptionMethod encryption, CompressionPriority priority)
		{
			// Encryption is on and a password is set, so the round trip must carry these as well
			// as the enum fields.
			var stored = new JobCompressionInfo { Method = method, Engine = engine, EncryptionMethod = encryption, Priority = priority, IsEncryptionEnabled = true, Password = "p" };

			var saved = stored.ToDesktopData().ToServiceData();

			Assert.Equal(new object[] { method, engine, encryption, priority, true, "p" },
				new object[] { saved.Method, saved.Engine, saved.EncryptionMethod, saved.Priority, saved.IsEncryptionEnabled, saved.Password });
		}

		[Fact]
		public void SevenZip_SavesAsA7zArchiveBy7Zip()
		{
			// Starting from a default job means the method choice is the only change before
			// saving.
			var info = new JobCompressionInfo().ToDesktopData();
			info.CompressionMethod = ContractMethod.SevenZip;

			var saved = info.ToServiceData();

			// Choosing 7-Zip on the job page sets both the archive format and the engine, not just
			// the format.
			Assert.Equal(ArchiveMethod.M7Zip, saved.Method);
			Assert.Equal(ArchiveEngine.E7Zip, saved.Engine);
		}
	}
}
