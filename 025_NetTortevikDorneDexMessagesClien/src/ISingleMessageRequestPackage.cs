/*
 * Extends the request with one optional message id and one optional message type.
 */
namespace Net.Tortevik.DorneDex.Messages.Client.Core
{


    public interface ISingleMessageRequestPackage : IMessageRequestPackage
    {
        long? MessageId { get; set; }
        int? MessageType { get; set; }
    }


}
