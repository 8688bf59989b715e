using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
    /// <summary>
    /// Типы приложений
    /// </summary>
    [DataContract(Name = "ApplicationType", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Tools")]
    public enum ApplicationType : byte
    {
        /// <summary>
        /// DorneDex
        /// </summary>
        [EnumMember]
        DorneDex,

        /// <summary>
        /// PRINORA
        /// </summary>
        [EnumMember]
        Prinora,

        /// <summary>
        /// DorneDex for Linux
        /// </summary>
        [EnumMember]
        DorneDexForLinux
    }
}
