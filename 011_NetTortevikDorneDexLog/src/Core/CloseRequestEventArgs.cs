/*
 * Event data carrying a close code that only the constructor sets.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    using System;

    public class CloseRequestEventArgs : EventArgs
    {
        public CloseRequestEventArgs(ProcessCloseCode code)
        {
            this.Code = code;
        }

        public ProcessCloseCode Code { get; private set; }
    }
}
