/*
 * Byte-sized kinds of destination meta file; zero means unknown.
 */
namespace Net.Tortevik.DorneDex.Job.Core.Destination
{
    public enum MetaFileType : byte
    {
        Unknown = 0,
        LogShippingSubscriptionFile = 1,
        LastChainBackupsListFile = 2
    }
}
