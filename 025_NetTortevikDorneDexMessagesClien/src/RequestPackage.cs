/*
 * Pairs a fetch argument with its request tag for the receiver's background fetch.
 */
using Net.Tortevik.DorneDex.Messages.Core;

namespace Net.Tortevik.DorneDex.Messages.Client.Core
{
    internal class RequestPackage<T>
    {
        public T Argument { get; set; }

        public string RequestTag { get; set; }
    }
}
