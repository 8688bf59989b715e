namespace Net.Tortevik.DorneDex.Web.Client.JobTrace {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BackupMode", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.B" +
        "ackup")]
    public enum BackupMode : byte {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Manually = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Schedule = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cli = 3,
    }
}
