using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// One group of the application's settings (see <see cref="AppSettingsGroup"/>).
	/// </summary>
	[DataContract]
	[KnownType(typeof(AppGeneralSettingsInfo))]
	[KnownType(typeof(AppSecuritySettingsInfo))]
	[KnownType(typeof(AppProtectionSettingsInfo))]
	[KnownType(typeof(AppLogSettingsInfo))]
	public abstract class AppSettingsGroupInfo
	{
	}
}
