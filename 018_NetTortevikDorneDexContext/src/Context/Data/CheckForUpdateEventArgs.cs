/*
 * Passes two values, fixed at construction, to handlers of an update-check event: whether the
 * check is forced and a mode string.
 */
namespace Net.Tortevik.DorneDex.Context.Context.Data
{
    using System;

    public class CheckForUpdateEventArgs : EventArgs
    {
        public CheckForUpdateEventArgs(bool withForce, string mode)
        {
            WithForce = withForce;
            Mode = mode;
        }

        public bool WithForce { get; }

        public string Mode { get; }
    }
}
