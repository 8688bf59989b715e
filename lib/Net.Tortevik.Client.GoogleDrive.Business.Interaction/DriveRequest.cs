namespace Net.Tortevik.Client.GoogleDrive.Business.Interaction
{
	/// <summary>
	/// A call to the Drive API (v2) that answers with a T; <see cref="DriveClient.Execute{T}"/> runs
	/// it, signing and sending each HTTP request it makes.
	/// </summary>
	public abstract class DriveRequest<T>
	{
		protected internal abstract T Run(DriveClient client);
	}
}
