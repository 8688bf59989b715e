/*
 * Holds the connection settings for a MySQL server, plus a UseSsh flag and SSH settings. It is a
 * CredentialsShortInfo subtype that the base class lists as a known type.
 */
using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Credentials;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract
{

    [DataContract]
    public class LocalMySqlCredentialsInfo : CredentialsShortInfo
    {
        /// <summary>
        /// Sets ServerType so that the base field matches this subclass. The DataContractSerializer
        /// does not run constructors when it deserializes, so a received object keeps whatever
        /// ServerType the sender sent.
        /// </summary>
        public LocalMySqlCredentialsInfo()
        {
            ServerType = ServerType.MySqlServer;
        }

        [DataMember]
        public string HostName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Ports are uint, so the type cannot hold a negative value, though it does allow zero.
        /// </summary>
        [DataMember]
        public uint MySqlPort { get; set; }

        [DataMember]
        public bool UseSsh { get; set; }

        [DataMember]
        public string SshHostName { get; set; }

        [DataMember]
        public string SshUserName { get; set; }

        [DataMember]
        public string SshPassword { get; set; }

        [DataMember]
        public uint SshPort { get; set; }

        [DataMember]
        public uint SshMappedPort { get; set; }

        [DataMember]
        public PRINORA.Channel.Contract.DataContract.Network.AuthenticationMethod SshAuthenticationMethod { get; set; }

        [DataMember]
        public string SshPrivateKey { get; set; }

        /// <summary>
        /// Seconds a command may take.
        /// </summary>
        [DataMember]
        public int Timeout { get; set; }

        /// <summary>
        /// Folder of the client programs (mysqldump); empty: found on the machine.
        /// </summary>
        [DataMember]
        public string PathToBinFolder { get; set; }

    }

}
