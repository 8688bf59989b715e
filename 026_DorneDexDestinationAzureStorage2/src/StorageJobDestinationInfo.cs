/*
 * Holds the XML-serialized settings of a storage job destination, a path and a concurrent upload
 * limit; each setter raises a property-changed notification only when the value actually changes.
 */
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Core;
using System.Xml.Serialization;

namespace DorneDex.Destination.AzureStorage2.Impl
{
    public class StorageJobDestinationInfo : JobDestinationInfoBase
    {
        public const byte DefaultMaxConcurrentUploads = 4;

        private string _path;

        /// <summary>
        /// Null means the limit was never set, so the getter falls back to
        /// DefaultMaxConcurrentUploads (4).
        /// </summary>
        private byte? _maxConcurrentUploads;

        [XmlAttribute("Path")]
        public override string Path
        {
            get => _path;
            set
            {
                if(_path != value)
                {
                    _path = value;
                    RaisePropertyChanged(nameof(Path));
                }
            }
        }

        [XmlAttribute("MaxConcurrentUploads")]
        [XmlDefaultValue(DefaultMaxConcurrentUploads)]
        public byte MaxConcurrentUploads
        {
            get => _maxConcurrentUploads ?? DefaultMaxConcurrentUploads;
            set
            {
                // This is a lifted comparison, so assigning 4 when nothing is set still counts as
                // a change because null differs from 4.
                if(_maxConcurrentUploads != value)
                {
                    _maxConcurrentUploads = value;
                    RaisePropertyChanged(nameof(MaxConcurrentUploads));
                }
            }
        }
    }
}
