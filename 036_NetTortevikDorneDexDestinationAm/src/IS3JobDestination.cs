/*
 * Exposes the path and two timeouts that S3 job destinations provide.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	public interface IS3JobDestination
	{
		string Path { get; }
		int Timeout { get; }
		int ReadWriteTimeout { get; }
	}
}
