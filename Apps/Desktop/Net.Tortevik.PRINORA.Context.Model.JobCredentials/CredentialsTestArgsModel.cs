using Net.Tortevik.PRINORA.Context.Model.Common;

namespace Net.Tortevik.PRINORA.Context.Model.JobCredentials
{
	/// <summary>A test of one connection: the connection, and the result the test window shows.</summary>
	public class CredentialsTestArgsModel : TestArgsModel
	{
		public CredentialsTestArgsModel(CredentialsItemModel credentialsItem)
		{
			CredentialsItem = credentialsItem;
		}

		public CredentialsItemModel CredentialsItem { get; }
	}
}
