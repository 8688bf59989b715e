/*
 * Lightweight channel reference holding id, name and type, plus the byte-backed enum naming each
 * supported channel kind, with Unknown as the zero default.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Notification
{
	[DataContract]
	public class NotificationChannelShortInfo
	{
		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public NotificationChannelType NotificationChannelType { get; set; }
	}

	[DataContract]
	public enum NotificationChannelType : byte
	{
		[EnumMember]
		Unknown = 0,

		[EnumMember]
		Slack = 1,

		[EnumMember]
		MsTeams = 2,

		[EnumMember]
		Discord = 3,

		[EnumMember]
		CustomWebhook = 4
	}
}
