namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    /// <summary>
    /// Object type codes of IDbBackupType.ObjectType, as the job log numbers them
    /// (Log.Backup.ObjectType): File is a folder (file) backup, which mail notifications always
    /// report whatever backup types they are set for.
    /// </summary>
    public static class DbObjectType
    {
        public const byte File = 4;
    }
}
