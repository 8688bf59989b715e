namespace Net.Tortevik.DorneDex.Web.Client.PrinoraAppError
{
	/// <summary>
	/// Data contract of the web service (PrinoraAppError): AppErrorDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AppErrorDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AppErrorDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// An omitted InstallationId or InstallationKey reads as Guid.Empty.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.Guid InstallationId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string StackTrace { get; set; }

		/// <summary>
		/// Hash, ErrorTemplateHash and StackTraceHash are taken as given. Nothing here computes or
		/// checks them.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string Hash { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime CreatedAt { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ErrorTemplate { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ErrorTemplateHash { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string StackTraceHash { get; set; }

		/// <summary>
		/// Separate from Message.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string ErrorMessage { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.Guid InstallationKey { get; set; }

		/// <summary>
		/// AccountContent.AppVersionDataInfo, a different type from the one AppErrorDataInfo uses.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public Net.Tortevik.DorneDex.Web.Client.AccountContent.AppVersionDataInfo AppVersionDataInfo { get; set; }
	}
}
