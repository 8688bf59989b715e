/*
 * Empty data contract, which serializes as an element with no members.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Download
{
    [DataContract]
    public class DownloadFileRunParameters
    {
    }
}
