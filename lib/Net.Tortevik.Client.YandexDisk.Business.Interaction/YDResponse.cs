namespace Net.Tortevik.Client.YandexDisk.Business.Interaction
{
	/// <summary>What a Yandex Disk request gave back.</summary>
	public class YDResponse<TData>
	{
		public YDResponse(TData data)
		{
			Data = data;
		}

		public TData Data { get; }
	}
}
