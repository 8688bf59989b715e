/*
 * Folder destination job settings that expose a plain settable Path override.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Folder
{
    public class FolderJobDestinationInfo : JobDestinationInfoBase
    {
        public override string Path { get; set; }
    }
}
