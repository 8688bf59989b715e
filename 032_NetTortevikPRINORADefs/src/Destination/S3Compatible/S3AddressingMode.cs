/*
 * Chooses whether S3 requests carry the bucket in the host name or the path.
 */
namespace Net.Tortevik.PRINORA.Defs.Destination.S3Compatible
{
    public enum S3AddressingMode : byte
    {
        VirtualHostedStyle,

        PathStyle
    }
}
