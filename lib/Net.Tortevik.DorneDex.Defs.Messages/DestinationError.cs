namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// The destination operation that failed (message code of the error).
	/// </summary>
	public enum DestinationError
	{
		CreateFile = 1111,
		CreateFolder = 1112,
		DeleteFile = 1113,
		GetFileInfo = 1114,
		GetFileList = 1115,
		GetFolders = 1116,
		ReadFile = 1117
	}
}
