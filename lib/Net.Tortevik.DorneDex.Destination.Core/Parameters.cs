namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Names of the values in the destination's job log messages (Dst_*), which the message texts
    /// refer to.
    /// </summary>
    public static class Parameters
    {
        public const string File = "File";
        public const string Folder = "Folder";
        public const string LocalFile = "LocalFile";
        public const string LocalFolder = "LocalFolder";
        public const string RemoteFile = "RemoteFile";
        public const string RemoteFolder = "RemoteFolder";
        public const string SearchMask = "SearchMask";
    }
}
