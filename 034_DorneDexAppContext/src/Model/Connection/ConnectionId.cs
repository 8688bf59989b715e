/*
 * Identifies a connection by a nullable local id and a nullable global id, passed to RecordId. It
 * can be built empty, from raw values, or from either contract id type. Create maps a null
 * contract id to null.
 */
using PRINORA.Channel.Contract.DataContract.Credentials;

namespace DorneDex.App.Context.Model.Connection
{
    using Common;

    using Net.Tortevik.Client.Common.SyncToGlobalDB;

    /// <summary>
    /// Connection identifier.
    /// </summary>
    public class ConnectionId : RecordId<long?>
    {
        #region CONSTRUCTORS

        public ConnectionId() : base(null, null)
        {
        }

        public ConnectionId(long? localId, long? globalId) : base(localId, globalId)
        {
        }

        public ConnectionId(JobCredentialsId jobCredentialsId) : base(jobCredentialsId.LocalId, jobCredentialsId.GlobalId)
        {
        }

        public ConnectionId(CredentialsId credentialsId) : base(credentialsId.LocalId, credentialsId.GlobalId)
        {
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Returns null for null input instead of calling the constructor, which would read LocalId
        /// from the null argument.
        /// </summary>
        public static ConnectionId Create(CredentialsId credentialsId)
        {
            return credentialsId == null ? null : new ConnectionId(credentialsId);
        }
        #endregion
    }
}
