/*
 * Selects virtual-hosted or path-style bucket addressing, stored in one byte.
 */
namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible
{
	public enum S3AddressingMode : byte
	{
		VirtualHostedStyle=0,
		PathStyle = 1
	}
}
