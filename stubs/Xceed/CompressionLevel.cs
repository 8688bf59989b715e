// Stand-in for Xceed's zip library (not served by NuGet): the compression levels the job settings store.
namespace Xceed.Compression
{
	/// <summary>Deflate level of a zip archive; the numbers are those of the deflate scale.</summary>
	public enum CompressionLevel
	{
		None = 0,
		Lowest = 1,
		Normal = 6,
		Highest = 9,
	}
}
