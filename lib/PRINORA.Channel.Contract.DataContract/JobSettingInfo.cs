using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>The settings of a job of no particular kind (answered, without a value, for a job that has no data).</summary>
	[DataContract]
	public class JobSettingInfo : BaseJobSettingsInfo
	{
	}
}
