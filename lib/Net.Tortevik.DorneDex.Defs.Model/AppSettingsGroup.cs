namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// A group of the application's settings, as IConfigService.GetAppSettings reads one.
	/// </summary>
	public enum AppSettingsGroup
	{
		General,
		Security,
		Protection,
		Log
	}
}
