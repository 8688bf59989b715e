/*
 * WCF contract that returns a TokenInfo for a DestinationId, with a second call to reset the token
 * for that destination.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using System.ServiceModel;

namespace Net.Tortevik.DorneDex.Log.OAuth
{
    [ServiceContract]
    public interface IOAuth2Source
    {
        [OperationContract]
        TokenInfo GetToken(DestinationId destinationId);
        [OperationContract]
        void ResetToken(DestinationId destinationId);

    }
}
