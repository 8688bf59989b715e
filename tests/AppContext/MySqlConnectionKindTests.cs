using System.Linq;
using System.Threading.Tasks;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.Connection;
using Net.Tortevik.DorneDex.Tools;
using Tortevik.SqlServerMeta;
using Xunit;

namespace DorneDex.Tests.AppContext
{
	/// <summary>
	/// App Config's MySQL connection, saved, listed and opened again as its windows make the calls
	/// (the connection window's type and boxes, Save, AppRegisteredControl's list and Edit).
	/// </summary>
	public class MySqlConnectionKindTests : IClassFixture<RegisteredAgentFixture>
	{
		/// <summary>
		/// The fixture is shared by every test in this class.
		/// </summary>
		[Fact]
		public async Task MySqlConnection_IsListedAndEditedAsMySql()
		{
			var list = new ConnectionListModel();
			var edit = new ConnectionEditModel(list);
			// The MySQL type is chosen before loading, so that Value becomes the MySQL model.
			edit.ServerType = edit.ServerTypes.First(x => x.ServerType.Value == ServerType.MySqlServer);
			// Value is set only once the load task has finished.
			await edit.LoadCommand.CurrentTask;
			var connection = (NetworkMySqlServerConnectionModel)edit.Value;
			connection.HostName = "127.0.0.1";
			connection.MySqlPort = 3307;
			connection.UserName = "u";
			connection.Password = "p".ToSecureString();
			// SaveCommand returns null when the save succeeds.
			Assert.Null(await (Task<System.Exception>)edit.SaveCommand.ExecuteAsync(connection));

			await list.LoadAsync();
			// The list names the connection "host:port".
			var item = list.Items.Single(x => x.DisplayName == "127.0.0.1:3307");
			Assert.Equal(ServerType.MySqlServer, item.ServerType.Value);

			var opened = new ConnectionEditModel(list);
			// Opening again passes the list item to Load, as the Edit button does.
			opened.LoadCommand.Execute(item);
			await opened.LoadCommand.CurrentTask;
			var mySql = Assert.IsType<NetworkMySqlServerConnectionModel>(opened.Value);
			Assert.Equal("127.0.0.1", mySql.HostName);
			Assert.Equal(3307, mySql.MySqlPort);
		}
	}
}
