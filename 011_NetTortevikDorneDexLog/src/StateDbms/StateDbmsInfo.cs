/*
 * Serializable state of one DBMS server: its activity state, name, server type, the time of this
 * state, the time of the previous state change and error detail. It supports cloning and a short
 * text form for logs.
 */
using System;
using System.Runtime.Serialization;

using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Log.StateDbms
{
    [DataContract]
    public class StateDbmsInfo : ICloneable
    {
        [DataMember]
        public StateActivityDbms StateActivityDbms { get; set; }

        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public DateTime StateDate { get; set; }

        [DataMember]
        public DateTime TimePreviosStateChange { get; set; }

        [DataMember]
        public ServerType ServerType { get; set; }

        [DataMember]
        public string ErrorDetail { get; set; }


        /// <summary>
        /// Copies every member.
        /// </summary>
        public object Clone()
        {
            // Builds a new instance and assigns each of the six properties from this one. The
            // result is a separate object, so setting a property on the clone leaves the source
            // unchanged.
            return new StateDbmsInfo
            {
                StateActivityDbms = StateActivityDbms,
                TimePreviosStateChange = TimePreviosStateChange,
                ServerName = ServerName,
                StateDate = StateDate,
                ServerType = ServerType,
                ErrorDetail = ErrorDetail
            };
        }


        /// <summary>
        /// The two formatted halves are joined with only a space, giving text such as ServerName:
        /// "a"; StateActivityDbms: "b" StateDate: "..."; TimePreviosStateChange: "...". ServerType
        /// and ErrorDetail are not included.
        /// </summary>
        public override string ToString() => string.Format( "{0}: \"{1}\"; {2}: \"{3}\"", nameof(ServerName), ServerName, nameof(StateActivityDbms), StateActivityDbms ) + string.Format( " {0}: \"{1}\"; {2}: \"{3}\"", nameof(StateDate), StateDate, nameof(TimePreviosStateChange), TimePreviosStateChange );
    }
}
