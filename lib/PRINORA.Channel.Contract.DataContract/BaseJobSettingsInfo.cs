using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Restore;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>A job's stored settings as the desktop apps load them; each kind of job derives its own. HasValue is false for a job that has no settings (yet).</summary>
	[DataContract]
	[KnownType(typeof(JobSettingInfo))]
	[KnownType(typeof(RestoreJobSettingsInfo))]
	public abstract class BaseJobSettingsInfo
	{
		[DataMember]
		public bool HasValue { get; set; }
	}
}
