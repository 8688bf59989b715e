/*
 * Holds the settings for a remote SQL backup as a serializable data contract: one boolean flag per
 * kind of database content or scripting behaviour, plus two enums from the scripting library for
 * the target server version and engine type.
 */
namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql
{
    using System.Runtime.Serialization;

    using Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting;

    /// <summary>
    /// Under DataContract, only members marked DataMember are serialized, so a new property needs
    /// that attribute to reach the other side.
    /// </summary>
    [DataContract]
    public class RemouteSqlBackupOptionInfo : BaseBackupOptionInfo
    {
        [DataMember]
        public bool ScriptDatabaseHeader { get; set; }

        [DataMember]
        public bool ScriptRolesAndUsers { get; set; }

        [DataMember]
        public bool ScriptSchemas { get; set; }

        [DataMember]
        public bool ScriptUserDefinedTypes { get; set; }

        [DataMember]
        public bool ScriptAssemblies { get; set; }

        [DataMember]
        public bool ScriptUserDefinedAggregates { get; set; }

        [DataMember]
        public bool ScriptUserDefinedFunctionsAndProcedures { get; set; }

        [DataMember]
        public bool ScriptViews { get; set; }

        /// <summary>
        /// The property name is the default serialized member name, so renaming it, even to correct
        /// the spelling, breaks compatibility with existing peers.
        /// </summary>
        [DataMember]
        public bool ScriptTabes { get; set; }

        [DataMember]
        public bool ScriptData { get; set; }

        [DataMember]
        public bool ScriptIndexes { get; set; }

        [DataMember]
        public bool ScriptTriggers { get; set; }

        [DataMember]
        public bool ScriptFullTextCatalogs { get; set; }

        [DataMember]
        public bool ScriptCheckConstraints { get; set; }

        [DataMember]
        public bool ScriptCertificates { get; set; }

        [DataMember]
        public bool ScriptPermissions { get; set; }

        [DataMember]
        public bool ScriptXmlSchemeCollection { get; set; }

        [DataMember]
        public bool IncludeIfNotExists { get; set; }

        [DataMember]
        public bool ContinueScriptingOnError { get; set; }

        /// <summary>
        /// The serializer writes enum values by member name.
        /// </summary>
        [DataMember]
        public SqlServerVersion TargetVersion { get; set; }

        [DataMember]
        public TSqlEngineType TargetEngineType { get; set; }

        [DataMember]
        public bool CreateSnapshot { get; set; }
    }
}
