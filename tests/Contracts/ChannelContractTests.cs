using System;
using System.IO;
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;
using Tortevik.SqlServerMeta;
using System.Linq;
using System.ServiceModel.Description;
using Net.Tortevik.DorneDex.Job.Cli.Ext;
using PRINORA.Channel.Contract.OperationContract;
using Xunit;

namespace Tests.Contracts
{
	/// <summary>
	/// The contracts go over the local channels as WCF sends them: DataContractSerializer against
	/// the declared type.
	/// </summary>
	public class ChannelContractTests
	{
		/// <summary>
		/// Serializes against the declared type, as the channel does, so a derived instance behind
		/// a base-typed variable survives only if that base lists it as known.
		/// </summary>
		private static T RoundTrip<T>(T value)
		{
			var serializer = new DataContractSerializer(typeof(T));
			using (var stream = new MemoryStream())
			{
				serializer.WriteObject(stream, value);
				stream.Position = 0;
				return (T)serializer.ReadObject(stream);
			}
		}

		[Fact]
		public void KnownCredentials_TravelAsTheirOwnType()
		{
			CredentialsShortInfo sent = new LocalMySqlCredentialsInfo
			{
				Id = new CredentialsId { LocalId = 4, GlobalId = null },
				Name = "db01:3306",
				ServerType = ServerType.MySqlServer,
				HostName = "127.0.0.1",
				MySqlPort = 3306,
				UseSsh = true,
				SshMappedPort = 13306
			};

			// IsType checks the exact type, so coming back as the base type would fail here.
			var received = Assert.IsType<LocalMySqlCredentialsInfo>(RoundTrip(sent));

			Assert.Equal(4L, received.Id.LocalId);
			Assert.Null(received.Id.GlobalId);
			Assert.Equal("127.0.0.1", received.HostName);
			Assert.Equal(13306u, received.SshMappedPort);
			Assert.Equal(ServerType.MySqlServer, received.ServerType);
		}

		[Fact]
		public void CredentialsNotListedAsKnown_DoNotTravelAsTheBase()
		{
			CredentialsShortInfo sent = new AmazonRdsSqlCredentialsInfo { ServerName = "localhost" };

			// DataContractSerializer refuses a derived type its base does not list, instead of
			// sending only the base members.
			Assert.Throws<SerializationException>(() => RoundTrip(sent));
		}

		[Fact]
		public void BackupOptions_TravelAsTheServersOwnOptions()
		{
			BaseBackupOptionInfo sent = new SqlBackupOptionsInfo
			{
				CompressionInfo = MsSqlNativeCompressionInfo.DontCompress,
				BrokenChainBehavior = BrokenChainBehavior.MakeFull
			};

			var received = Assert.IsType<SqlBackupOptionsInfo>(RoundTrip(sent));

			Assert.Equal(MsSqlNativeCompressionInfo.DontCompress, received.CompressionInfo);
			Assert.Equal(BrokenChainBehavior.MakeFull, received.BrokenChainBehavior);
		}

		[Fact]
		public void Failures_TravelInsideTheResponse()
		{
			// The exception does not cross itself; only its message and the full name of its type
			// do.
			var failed = RoundTrip(new ResponseInfo<CredentialsShortInfo>(new InvalidOperationException("no server")));
			var empty = RoundTrip(new ResponseInfo<CredentialsShortInfo>());

			Assert.False(failed.IsSuccess);
			Assert.Equal("no server", failed.Message);
			Assert.Equal(typeof(InvalidOperationException).FullName, failed.ErrorType);
			Assert.True(empty.IsSuccess);
			Assert.Null(empty.Value);
		}

		[Fact]
		public void JobCredentialsId_KeepsBothIds()
		{
			var received = RoundTrip(new JobCredentialsId(3, 503));

			Assert.Equal(3L, received.LocalId);
			Assert.Equal(503L, received.GetRawGlobalId());
		}

		[Fact]
		public void ServerTypeNumbers_AreFixedOnTheWire()
		{
			// The cast value 6 must come back as PostgreSql. That ties the member to the number,
			// so renumbering the enum breaks this.
			var received = RoundTrip(new[] { ServerType.LocalPostgreSql, (ServerType)6 });

			Assert.Equal(new[] { ServerType.LocalPostgreSql, ServerType.PostgreSql }, received);
			// A number with no member cannot be written at all.
			Assert.Throws<SerializationException>(() => RoundTrip((ServerType)8));
		}
	
		/// <summary>
		/// An Id of 0 sends no JobCredentialsId. DbmsType.None sends no server type.
		/// </summary>
		[Theory]
		[InlineData(0L, DbmsType.None, null, null)]
		[InlineData(5L, DbmsType.PostgreSql, 5L, ServerType.PostgreSql)]
		[InlineData(0L, DbmsType.LocalPostgreSql, null, ServerType.LocalPostgreSql)]
		public void CredentialsRequests_MapOntoTheServiceRequest(long id, DbmsType dbmsType, long? expectedId, ServerType? expectedServerType)
		{
			var request = new GetCredentialsRequest { Id = id, DbmsType = dbmsType, DbmsName = "db01" }.ToServiceData();

			Assert.Equal(expectedId, request.JobCredentialsId?.LocalId);
			Assert.Equal(expectedServerType, request.ServerType);
			Assert.Equal("db01", request.Name);
		}
	
		[Fact]
		public void CallbackContract_IsAValidWcfContract_WithTheAnsweringCallsTwoWay()
		{
			var contract = ContractDescription.GetContract(typeof(ICallbackDesktopAppService));

			// One-way operations are left out. Only these four make the service wait for an
			// answer, so turning another into two-way changes the list.
			var twoWay = contract.Operations.Where(o => !o.IsOneWay).Select(o => o.Name).OrderBy(n => n);
			Assert.Equal(new[] { "ExistOpenedClient", "GetIdentificator", "Kill", "Ping" }, twoWay);
		}
	}
}
