using System.Runtime.Serialization;
using System;

namespace PRINORA.Channel.Contract.DataContract.Ads
{
	/// <summary>The advertisement the desktop apps show: its content and height, whether it is shown, when it was last asked for and how often to ask.</summary>
	[DataContract]
	public class AdsInfo
	{
		[DataMember]
		public string Content { get; set; }

		[DataMember]
		public int? Height { get; set; }

		[DataMember]
		public bool IsVisible { get; set; }

		[DataMember]
		public DateTime LastRequestAtUtc { get; set; }

		[DataMember]
		public TimeSpan RequestInterval { get; set; }
	}
}
