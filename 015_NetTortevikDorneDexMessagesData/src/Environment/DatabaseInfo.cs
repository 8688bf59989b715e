/*
 * Name and state of one database; the two-argument constructor turns a state string into a
 * DatabaseState through GetState.
 */
using System;
using System.Runtime.Serialization;
using DorneDex.Data.Common.Meta;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    [DataContract]
    public class DatabaseInfo
    {
        public DatabaseInfo()
        {
        }

        public DatabaseInfo(string name, string state) : this()
        {
            Name = name;
            State = GetState(state);
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DatabaseState State { get; set; }

        /// <summary>
        /// Null or empty input yields Online directly; other text goes to
        /// StringValueAttribute.GetEnumValue with case-insensitive ordinal matching and Online
        /// passed as the third argument.
        /// </summary>
        public static DatabaseState GetState(string value)
        {
            return String.IsNullOrEmpty(value)
                ? DatabaseState.Online
                : StringValueAttribute.GetEnumValue(value, StringComparison.OrdinalIgnoreCase, DatabaseState.Online);
        }
    }
}
