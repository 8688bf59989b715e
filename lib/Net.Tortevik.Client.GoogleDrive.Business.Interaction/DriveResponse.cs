namespace Net.Tortevik.Client.GoogleDrive.Business.Interaction
{
	/// <summary>What a call to the Drive API answered.</summary>
	public class DriveResponse<T>
	{
		public DriveResponse(T data)
		{
			Data = data;
		}

		public T Data { get; }
	}
}
