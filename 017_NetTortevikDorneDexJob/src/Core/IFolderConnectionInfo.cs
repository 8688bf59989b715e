/*
 * Holds the single folder path of a folder connection.
 */
namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface IFolderConnectionInfo
    {
        string Path { get; set; }
    }
}
