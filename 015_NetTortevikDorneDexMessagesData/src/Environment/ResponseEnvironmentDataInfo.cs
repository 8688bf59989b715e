/*
 * Environment response with three string-keyed maps: an obsolete one to name lists, one to
 * DatabaseInfo lists, and one to local server records whose databases list their files and an
 * optional error; ToString returns the whole response serialized through DataSerialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;
using Newtonsoft.Json;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    /// <summary>Environment data response message</summary>
    public class ResponseEnvironmentDataInfo : DataActionResult
    {
        public static ResponseEnvironmentDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<ResponseEnvironmentDataInfo>(data);
        }

        #region Serialized properties
        
        /// <summary>
        /// Still a [DataMember], so it is serialized next to SqlServersInfo; the Obsolete mark only
        /// warns code that uses it.
        /// </summary>
        [Obsolete("Use SqlServersInfo property")]
        [DataMember]
        public Dictionary<string, List<string>> SqlServers { get; set; }

        [DataMember]
        public Dictionary<string, List<DatabaseInfo>> SqlServersInfo { get; set; }

        [DataMember]
        public Dictionary<string, LocalSqlServerInfo> LocalSqlServerInfos { get; set; }

        #endregion

        public override string ToString()
        {
            return DataSerialization.Serialize(this);
        }

        #region Nested classes

        public class LocalSqlServerInfo
        {
            [DataMember]
            public List<LocalSqlServerDatabaseInfo> Databases { get; set; }
        }

        public class LocalSqlServerDatabaseInfo
        {
            [DataMember]
            public string Name { get; set; }

            /// <summary>
            /// Both attributes omit the key when the value is null, one for DataContract
            /// serialization and one for Json.NET; a database with no source name thus serializes
            /// with just Name and Files.
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string SourceDatabaseName { get; set; }

            [DataMember]
            public List<LocalSqlServerDatabaseFileInfo> Files { get; set; }

            /// <summary>
            /// Same rule as SourceDatabaseName, so an Error key appears only when a value was set.
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string Error { get; set; }
        }

        public class LocalSqlServerDatabaseFileInfo
        {
            [DataMember]
            public byte Type { get; set; }

            [DataMember]
            public string Name { get; set; }

            [DataMember]
            public string Path { get; set; }
        }

        #endregion
    }
}
