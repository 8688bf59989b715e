/*
 * Event data carrying one database version number, set in the constructor and not settable from
 * outside the class.
 */
using System;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
    public class DatabaseUpdateVersionEventArgs : EventArgs
    {
        public DatabaseUpdateVersionEventArgs(int databaseVersion)
        {
            DatabaseVersion = databaseVersion;
        }

        public int DatabaseVersion { get; private set; }
    }
}
