/*
 * Block sizes stored as byte codes; Default is zero, so an unset value reads as Default.
 */
namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    public enum BlockSize : byte
    {
        Default = 0,
        Bytes512 = 1,
        Bytes1024 = 2,
        Bytes2048 = 3,
        Bytes4096 = 4,
        Bytes8192 = 5,
        Bytes16384 = 6,
        Bytes32768 = 7,
        Bytes65536 = 8
    }
}
