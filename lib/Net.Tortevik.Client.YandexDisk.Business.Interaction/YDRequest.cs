namespace Net.Tortevik.Client.YandexDisk.Business.Interaction
{
	/// <summary>A request that <see cref="YandexDiskClient.Execute{TData}"/> runs.</summary>
	public abstract class YDRequest<TData>
	{
		internal abstract TData Perform(YandexDiskClient client);
	}
}
