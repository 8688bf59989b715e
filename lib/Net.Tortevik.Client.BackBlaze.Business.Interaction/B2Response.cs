namespace Net.Tortevik.Client.BackBlaze.Business.Interaction
{
	/// <summary>What an executed request gave back.</summary>
	public class B2Response<TData>
	{
		public B2Response(TData data)
		{
			Data = data;
		}

		public TData Data { get; }
	}
}
