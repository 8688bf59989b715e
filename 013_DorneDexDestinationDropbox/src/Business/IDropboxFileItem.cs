/*
 * The path, time and directory fields shared by file and folder entries, which lets folder
 * attributes be built from either.
 */
using System;

namespace DorneDex.Destination.Dropbox.Business
{
    public interface IDropboxFileItem
    {
        string Path { get; set; }

        DateTime Modified { get; set; }

        bool IsDir { get; set; }
    }
}
