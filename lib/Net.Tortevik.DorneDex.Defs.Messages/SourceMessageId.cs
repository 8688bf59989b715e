namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// Message codes of the file operations of a destination.
	/// </summary>
	public enum SourceMessageId
	{
		FileUploadError = 1201,
		FileDownloadError = 1202,
		FileDeleteError = 1203,
		FileGetInfoError = 1204,
		FileSearchError = 1205,
		FileVerifyError = 1206,
		FolderCreateError = 1207,
		FolderGetInfoError = 1208
	}
}
