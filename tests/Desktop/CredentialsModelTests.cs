using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using Xunit;

namespace Tests.Desktop
{
	public class CredentialsModelTests
	{
		/// <summary>
		/// An empty password passes. Integrated security drops the user check, unless a scheduled
		/// job demands it, which then needs both user and password.
		/// </summary>
		[Theory]
		[InlineData("db.local", "sa", "", false, false, null)]
		[InlineData("", "sa", "pw", false, false, "server")]
		[InlineData("db.local", "", "", false, false, "user")]
		[InlineData("db.local", "", "", true, false, null)]
		[InlineData("db.local", "", "", true, true, "user")]
		[InlineData("db.local", "sa", "", true, true, "password")]
		public void AConnectionIsCheckedForWhatItsJobNeeds(string server, string user, string password, bool integrated, bool scheduled, string error)
		{
			var item = CredentialsItemModel.FromContract(new RemoteSqlCredentialsInfo { Id = new CredentialsId { LocalId = 4 }, ServerName = server });
			item.UserName = user;
			item.Password = password;
			item.IsIntegratedSecurity = integrated;
			((IIntegratedSecurityCredentials)item).DemandingIntegratedSecurity = scheduled;
			Assert.Equal(error == null, item.IsModelValid);
			if (error != null)
			{
				Assert.Contains(error, item.Error, System.StringComparison.OrdinalIgnoreCase);

				// The window swaps the parameter for the arguments its progress window follows;
				// a connection that is not complete fails there before the service is asked.
				var credentials = new CredentialsModel();
				CredentialsTestArgsModel args = null;
				// The handler's new args replace the command parameter, so the test holds the same
				// object the command fills in.
				credentials.TestCredentialsCommand.BeforeExecute += (s, e) => e.Parameter = args = new CredentialsTestArgsModel((CredentialsItemModel)e.Parameter);
				credentials.TestCredentialsCommand.Execute(item);
				// Fails locally with the model's own error, and the service is never asked.
				Assert.False(args.IsSucces);
				Assert.Equal(item.Error, args.ErrorMessage);
			}
			var info = (RemoteSqlCredentialsInfo)item.ToContract();
			// The local id is kept through the edit.
			Assert.Equal(4, info.Id.LocalId);
			Assert.Equal(user, info.UserName);
		}
	}
}
