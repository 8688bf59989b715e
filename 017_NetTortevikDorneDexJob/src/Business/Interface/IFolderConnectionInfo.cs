/*
 * Connection to a folder source, which consists only of its path.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IFolderConnectionInfo
    {
        string Path { get; set; }
    }
}
