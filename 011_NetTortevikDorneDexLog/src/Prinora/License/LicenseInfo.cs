/*
 * Serializable snapshot of license state: whether licensing applies at all, the license type, when
 * the trial stops, the purchase and renew addresses, and an optional time of the last license
 * change.
 */
using System;
using System.Runtime.Serialization;

using Net.Tortevik.PRINORA.Defs.Lic;

namespace Net.Tortevik.DorneDex.Log.Prinora.License
{
    [DataContract]
    public class LicenseInfo
    {
        [DataMember]
        public bool        IsSupported       { get; set; }
        [DataMember]
        public LicenseType LicenseType       { get; set; }
        [DataMember]
        public DateTime    StopTrialDate     { get; set; }
        /// <summary>
        /// A reference type, so it stays null unless a caller fills it.
        /// </summary>
        [DataMember]
        public EndPointInfo EndPointInfo { get; set; }
        /// <summary>
        /// Дата последнего изменения лицензии
        /// </summary>
        [DataMember]
        public DateTime? LicenseChangeDate { get; set; }
    }
}
