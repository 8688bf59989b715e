namespace Net.Tortevik.Client.BackBlaze.Business.Interaction
{
	/// <summary>A call of the B2 API that <see cref="BackBlazeClient.Execute{TData}"/> runs; it answers with TData.</summary>
	public abstract class B2Request<TData>
	{
		internal abstract TData Perform(BackBlazeClient client);
	}
}
