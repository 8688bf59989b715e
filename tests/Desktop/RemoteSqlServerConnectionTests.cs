using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using Tortevik.SqlServerMeta;
using Xunit;

namespace Tests.Desktop
{
	/// <summary>
	/// A remote SQL Server connection made in the connection window (its Name and Server boxes)
	/// is tested against the server typed and reopens with it.
	/// </summary>
	public class RemoteSqlServerConnectionTests : IClassFixture<DesktopServiceFixture>
	{
		private readonly DesktopServiceFixture _fixture;

		public RemoteSqlServerConnectionTests(DesktopServiceFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void ANewRemoteConnection_IsTestedAgainstItsServer_AndReopensWithIt()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			// Nothing listens on a free port, so the connection fails at the server and not at its
			// name.
			var port = LocalPorts.FreePort();
			// SQL Server's "host,port" form. The connection must keep it whole.
			var server = "127.0.0.1," + port;
			var credentials = new CredentialsModel(null, _fixture.Channel);
			credentials.NewCredentialsCommand.Execute(EnumModel<ServerType>.GetInstanse(ServerType.RemoteSqlServer));
			var item = credentials.SelectedCredentialsItem;
			item.ServerName = server;
			item.Name = "sql server " + port;
			item.UserName = "sa";
			item.Password = "Pw-7c2d";

			var args = new CredentialsTestArgsModel(item);
			credentials.TestCredentialsCommand.Execute(args);
			Assert.False(args.IsSucces);
			// The failure must come from the connection attempt and not from a name lookup, which
			// shows host and port were split as typed.
			Assert.DoesNotContain("resolve", args.ErrorMessage);
			Assert.Contains("error: 40", args.ErrorMessage);

			credentials.SaveCredentialsCommand.Execute(item);
			var reopened = new CredentialsModel(null, _fixture.Channel);
			reopened.LoadCredentialsCommand.Execute(null);
			// The reopened connection must show the server string, port included.
			Assert.Equal(server, reopened.CredentialsCollection.Single(x => x.Id == item.Id).ServerName);
		}
	}
}
