/*
 * Extends the request with collections of message ids and short message type codes.
 */
using System.Collections.Generic;


namespace Net.Tortevik.DorneDex.Messages.Client.Core
{


    public interface IMultiMessageRequestPackage : IMessageRequestPackage
    {
        IEnumerable<long> MessageIds { get; set; }
        IEnumerable<short> MessageTypes { get; set; }
    }


}
