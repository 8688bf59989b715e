using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.AppOptions
{
	/// <summary>The application's options: automatic updates, error reports, statistics upload, the folder for temporary files, the language, and the app's password (the service asks it of each session's job list).</summary>
	[DataContract]
	public class AppOptionsInfo
	{
		[DataMember]
		public bool IsAutoUpdateEnabled { get; set; }

		[DataMember]
		public bool IsSendErrorReportEnabled { get; set; }

		[DataMember]
		public bool IsUploadStatistic { get; set; }

		[DataMember]
		public string DefaultTempFolder { get; set; }

		[DataMember]
		public string Language { get; set; }

		[DataMember]
		public bool IsAppPasswordEnabled { get; set; }

		[DataMember]
		public string AppPassword { get; set; }
	}
}
