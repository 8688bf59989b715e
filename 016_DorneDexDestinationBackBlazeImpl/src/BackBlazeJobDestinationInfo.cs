/*
 * Holds BackBlaze job destination settings, with Path serialized as an XML attribute named Path.
 */
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.BackBlaze.Impl
{
    public class BackBlazeJobDestinationInfo : JobDestinationInfoBase
    {
        #region Properties

        private string _path;

        [XmlAttribute("Path")]
        public override string Path
        {
            get => _path;
            set
            {
                // Assigning an equal value raises no change notification.
                if (_path != value)
                {
                    _path = value;
                    RaisePropertyChanged(nameof(Path));
                }
            }
        }

        #endregion Properties
    }
}
