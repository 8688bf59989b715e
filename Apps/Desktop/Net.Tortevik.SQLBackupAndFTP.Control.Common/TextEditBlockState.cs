namespace Net.Tortevik.SQLBackupAndFTP.Control.Common
{
	/// <summary>Where an in-place edit stands: shown, being edited, accepted (Enter) or cancelled (Escape, or focus gone).</summary>
	public enum TextEditBlockState
	{
		Viewing,
		Editing,
		Accepted,
		Cancelled
	}
}
