using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	/// <summary>Represents destination test.</summary>
	public class S3Test : TestBase
	{
		/// <summary>Initializes a new instance of the <see cref="S3Test" /> class.</summary>
		/// <param name="destination">The destination.</param>
		public S3Test(IDestination destination)
			: base(destination)
		{
		}
	}
}
