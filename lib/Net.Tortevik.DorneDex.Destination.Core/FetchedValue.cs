namespace Net.Tortevik.DorneDex.Destination.Core
{
	/// <summary>
	/// A value asked of a service once and kept, null included: Fetched tells whether it was asked.
	/// A struct, so a field of it starts as not fetched.
	/// </summary>
	public struct FetchedValue<T>
	{
		public bool Fetched { get; set; }

		public T Value { get; set; }
	}
}
