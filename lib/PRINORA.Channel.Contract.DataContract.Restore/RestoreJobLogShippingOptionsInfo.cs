using System.Runtime.Serialization;
using System;
using Tortevik.SqlServerMeta.Restore;

namespace PRINORA.Channel.Contract.DataContract.Restore
{
	/// <summary>How a restore job keeps a copy of a database up to date from its log backups, and whether (and how often) it reports.</summary>
	[DataContract]
	public class RestoreJobLogShippingOptionsInfo
	{
		[DataMember]
		public LogShippingType LogShippingType { get; set; }

		[DataMember]
		public bool NotifyMe { get; set; }

		[DataMember]
		public TimeSpan NotifyMeInterval { get; set; }
	}
}
