namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): LicenseResponseDataInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "LicenseResponseDataInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License")]
	public partial class LicenseResponseDataInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public LicenseType LicenseType { get; set; }

		/// <summary>
		/// Nullable dates and ints are null when the reply omits them, which is distinct from
		/// DateTime.MinValue or 0.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime? ExpirationDate { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ErrorMessage { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		/// <summary>
		/// A separate AccessToken from the one carried by BaseSignedInfo requests.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string AccessToken { get; set; }

		/// <summary>
		/// Ids above int.MaxValue (2,147,483,647) fit, so keep the value in a long, not an int.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long? LicenseId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string LicenseShortKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public AgentVersion MaxVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int? LicenseValidationTimeout { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? StopTrialDate { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? StopSubscriptionDate { get; set; }

		[System.Runtime.Serialization.DataMember]
		public LicenseEndPointInfo EndPoint { get; set; }

		[System.Runtime.Serialization.DataMember]
		public WebLogFeatureSubscription WebLogFeature { get; set; }

		/// <summary>
		/// Uses PrinoraSubscriptionFeature rather than a FeatureSubscription type like its
		/// neighbours.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public PrinoraSubscriptionFeature EmailNotificationFeature { get; set; }

		[System.Runtime.Serialization.DataMember]
		public DownAlertFeatureSubscription DownAlertFeature { get; set; }

		[System.Runtime.Serialization.DataMember]
		public LicenseAccountInfo AccountInfo { get; set; }

		/// <summary>
		/// These bools have three states. Null means omitted and should not be read as false by
		/// accident.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool? NeedUpdate { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool? AllowUploadStatistic { get; set; }

		[System.Runtime.Serialization.DataMember]
		public LicenseFeaturePermissions FeaturePermissions { get; set; }
	}
}
