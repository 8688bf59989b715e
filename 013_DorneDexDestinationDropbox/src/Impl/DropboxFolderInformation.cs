/*
 * Declares an internal class with no members.
 */
namespace DorneDex.Destination.Dropbox.Impl
{
	internal class DropboxFolderInformation
	{
    }
}
