/*
 * Holds the mail-to and mail-from strings as data members, with no check on their format.
 */
using System;
using System.Runtime.Serialization;
#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class SmtpInfo
    {
        [DataMember]
        public String MailTo { get; set; }

        [DataMember]
        public String MailFrom { get; set; }
    }
}
