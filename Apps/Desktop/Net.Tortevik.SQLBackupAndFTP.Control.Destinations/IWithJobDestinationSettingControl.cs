namespace Net.Tortevik.SQLBackupAndFTP.Control.Destinations
{
	/// <summary>A destination kind's control that holds the job's own settings of the destination (folder, keeping rules).</summary>
	public interface IWithJobDestinationSettingControl
	{
		JobDestinationSettingControl JobDestinationSettings { get; }
	}
}
