/*
 * Serializable pair of license web addresses, kept as plain strings: one for purchase and one for
 * renewal.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Prinora.License
{
    [DataContract]
    public class EndPointInfo
    {
        [DataMember]
        public string PurchaseUri { get; set; }

        [DataMember]
        public string RenewUri { get; set; }
    }
}
