/*
 * Describes a database server by name, byte server type, database list and an optional job
 * credentials id, so it can go through both data contract and XML serialization. The nullable id
 * is skipped by XmlSerializer and goes through a string property instead, so the attribute can be
 * left out when it has no value.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.MonitoringDataBase
{
    /// <summary>
    /// DBSM정보(Name, DataBases, ServerType)에 대한 클래스선언
    /// </summary>
    [DataContract]
    public class DBSMInfo
    {
        /// <summary>
        /// 이름프로퍼티
        /// </summary>
        [DataMember, XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// DataBases 배렬(DataBaseInfo선언리스트)프로퍼티
        /// </summary>
        [DataMember, XmlArray("DataBases"), XmlArrayItem("DataBase", Type = typeof(DataBaseInfo))]
        public List<DataBaseInfo> DataBases { get; set; }

        /// <summary>
        /// ServerType(byte)프로퍼티
        /// </summary>
        [DataMember, XmlAttribute("ServerType")]
        public byte ServerType { get; set; }
        
        /// <summary>
        /// JobCredentialsId(nullable<long>)프로퍼티
        /// </summary>
        [DataMember, XmlIgnore]
        public long? JobCredentialsId { get; set; }

        /// <summary>
        /// JobCredentialsId XML attribute form (omitted when null)
        /// </summary>
        [XmlAttribute("JobCredentialsId")]
        public string JobCredentialsIdXml
        {
            // A null return makes XmlSerializer omit the attribute; a value of 42 is written as
            // "42".
            get { return JobCredentialsId.HasValue ? XmlConvert.ToString(JobCredentialsId.Value) : null; }
            // A missing or empty attribute gives null; other text is parsed by XmlConvert.ToInt64,
            // which throws on non-numeric input.
            set { JobCredentialsId = string.IsNullOrEmpty(value) ? (long?)null : XmlConvert.ToInt64(value); }
        }
    }

    /// <summary>
    /// Both members take no arguments and return nothing.
    /// </summary>
    public interface IMonitoringDataBaseSource
    {
        void CheckState();
        void StartSсheduler();
    }
}
