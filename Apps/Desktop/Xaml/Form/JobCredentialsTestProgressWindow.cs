using Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
	/// <summary>
	/// Follows the test of a connection (the connection window opens it with the test's
	/// <see cref="TestProgressWindow.TestArgs"/>); the first commit opens it but does not hold it.
	/// </summary>
	public class JobCredentialsTestProgressWindow : TestProgressWindow
	{
		public JobCredentialsTestProgressWindow()
			: base("Test connection", "Connecting to the server...")
		{
		}
	}
}
