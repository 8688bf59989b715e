using System.Collections.Generic;
using System.Xml.Serialization;
using Tortevik.SqlServerMeta;

namespace Tortevik.Net.DorneDex.Service.State.States
{
    /// <summary>
    /// The server authentications whose jobs wait for a lazy update (RaiseLazyUpdateJob): one
    /// container per authentication id and server type.
    /// </summary>
    public class ServerAuthState : BaseState
    {
        private List<ServerAuthContainer> _lazyUpdateAuthContainers = new List<ServerAuthContainer>();

        [XmlArray("LazyUpdateAuthContainers")]
        [XmlArrayItem("Container")]
        public List<ServerAuthContainer> LazyUpdateAuthContainers
        {
            get
            {
                return _lazyUpdateAuthContainers;
            }
            set
            {
                if (_lazyUpdateAuthContainers != value)
                {
                    _lazyUpdateAuthContainers = value ?? new List<ServerAuthContainer>();
                    OnPropertyChanged(nameof(LazyUpdateAuthContainers));
                }
            }
        }

        /// <summary>One authentication (by its id) of one server type.</summary>
        public class ServerAuthContainer
        {
            [XmlAttribute("Id")]
            public long Id { get; set; }

            [XmlAttribute("Type")]
            public ServerType Type { get; set; }
        }
    }
}
