/*
 * Serializable set of three flags telling whether a job backup has object results, objects and log
 * entries, with a ToString for logs.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobBackupContentInfo
    {
        [DataMember]
        public bool HasBackupObjectResult { get; set; }

        [DataMember]
        public bool HasBackupObject { get; set; }

        [DataMember]
        public bool HasLog { get; set; }

        public override string ToString()
            =>$"{nameof(HasBackupObjectResult)}: \"{HasBackupObjectResult}\"; {nameof(HasBackupObject)}: \"{HasBackupObject}\"; " +
              $"{nameof(HasLog)}: \"{HasLog}\"";
    }
}
