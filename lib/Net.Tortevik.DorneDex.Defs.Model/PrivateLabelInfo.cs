using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// Private label of the account: the home site shown in place of the product's.
	/// </summary>
	[DataContract]
	public class PrivateLabelInfo
	{
		[DataMember]
		public string SiteHome { get; set; }
	}
}
