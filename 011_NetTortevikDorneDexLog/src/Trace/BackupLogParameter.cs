/*
 * Serializable name/value pair attached to a backup log entry, with optional extra text.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class BackupLogParameter
    {
        public BackupLogParameter()
        {

        }

        /// <summary>
        /// AdditionalInfo is not set here and stays null.
        /// </summary>
        public BackupLogParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string AdditionalInfo { get; set; }
    }
}
