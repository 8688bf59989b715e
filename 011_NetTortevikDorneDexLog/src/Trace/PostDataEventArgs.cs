/*
 * Event data carrying a request id and lines; the array reference is stored as given, with no copy
 * and no null check.
 */
using System;
namespace Net.Tortevik.DorneDex.Log.Trace
{
    public class PostDataEventArgs : EventArgs
    {
        public PostDataEventArgs(string requestId, string [] lines)
        {
            RequestId   = requestId;
            Lines       = lines;
        }

        public string RequestId { get; private set; }
        public string [] Lines {get; private set; }
    }
}
