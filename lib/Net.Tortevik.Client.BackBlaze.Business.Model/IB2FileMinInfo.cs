namespace Net.Tortevik.Client.BackBlaze.Business.Model
{
	/// <summary>What a listing tells of one stored entry.</summary>
	public interface IB2FileMinInfo : IB2FileTimeInfo
	{
		string FileId { get; }

		string FileName { get; }

		long Length { get; }

		bool IsFile { get; }

		bool IsFolder { get; }

		/// <summary>The SHA-1 of the content as the service keeps it (hex), or null.</summary>
		string GetCheckSumm();
	}
}
