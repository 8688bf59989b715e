/*
 * Wraps a request's result in a value set once at construction.
 */
namespace DorneDex.Destination.Dropbox.Business
{
	public class DropboxResponse<T>
	{
		public DropboxResponse(T data)
		{
			Data = data;
		}

		public T Data { get; private set; }
	}
}
