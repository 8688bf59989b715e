// Stand-in for Xceed's zip library (not served by NuGet): the encryption methods the job settings store.
namespace Xceed.Zip
{
	/// <summary>
	/// How a zip archive's entries are encrypted. Compatible is the classic zip encryption; WinZipAes
	/// (also called AES) takes its key size from the strength (128, 192 or 256); AES128 and AES256 fix it.
	/// </summary>
	public enum EncryptionMethod
	{
		Compatible = 0,
		WinZipAes = 1,
		AES = WinZipAes,
		AES128 = 2,
		AES256 = 3,
	}
}
