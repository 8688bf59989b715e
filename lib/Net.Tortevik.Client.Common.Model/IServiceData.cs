namespace Net.Tortevik.Client.Common.Model
{
	/// <summary>
	/// Marks a type that a cloud service's reply is read into (the data of a client's response).
	/// </summary>
	public interface IServiceData
	{
	}
}
