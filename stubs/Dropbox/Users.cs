// Stand-in for Dropbox.Api.Users (the Dropbox SDK, not served by NuGet): the account and space
// usage calls of the Dropbox destination, real calls of the Dropbox API v2 (see DropboxClient.cs).
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api.Users
{
	public class UsersUserRoutes
	{
		private readonly DropboxClient _client;

		internal UsersUserRoutes(DropboxClient client)
		{
			_client = client;
		}

		public async Task<FullAccount> GetCurrentAccountAsync()
		{
			var json = await _client.Rpc("users/get_current_account", null, e => e).ConfigureAwait(false);
			return new FullAccount(new Name((string)json["name"]?["display_name"]));
		}

		public async Task<SpaceUsage> GetSpaceUsageAsync()
		{
			var json = await _client.Rpc("users/get_space_usage", null, e => e).ConfigureAwait(false);
			var allocation = (JObject)json["allocation"];
			var tag = (string)allocation?[".tag"];
			// An allocation tagged other than team or individual leaves both cases null here,
			// while the Dropbox SDK gives its Other case.
			return new SpaceUsage((ulong?)json["used"] ?? 0, new SpaceAllocation(
				tag == "team" ? new TeamSpaceAllocation((ulong?)allocation["allocated"] ?? 0, (ulong?)allocation["used"] ?? 0) : null,
				tag == "individual" ? new IndividualSpaceAllocation((ulong?)allocation["allocated"] ?? 0) : null));
		}
	}

	public class Name
	{
		public Name(string displayName) { DisplayName = displayName; }
		public string DisplayName { get; }
	}

	public class FullAccount
	{
		public FullAccount(Name name) { Name = name; }
		public Name Name { get; }
	}

	public class TeamSpaceAllocation
	{
		public TeamSpaceAllocation(ulong allocated, ulong used) { Allocated = allocated; Used = used; }
		public ulong Allocated { get; }
		public ulong Used { get; }
	}

	public class IndividualSpaceAllocation
	{
		public IndividualSpaceAllocation(ulong allocated) { Allocated = allocated; }
		public ulong Allocated { get; }
	}

	public class SpaceAllocation
	{
		public SpaceAllocation(TeamSpaceAllocation team, IndividualSpaceAllocation individual)
		{
			AsTeam = team == null ? null : new Team(team);
			AsIndividual = individual == null ? null : new Individual(individual);
		}
		public Team AsTeam { get; }
		public Individual AsIndividual { get; }
		public sealed class Team { internal Team(TeamSpaceAllocation value) { Value = value; } public TeamSpaceAllocation Value { get; } }
		public sealed class Individual { internal Individual(IndividualSpaceAllocation value) { Value = value; } public IndividualSpaceAllocation Value { get; } }
	}

	public class SpaceUsage
	{
		public SpaceUsage(ulong used, SpaceAllocation allocation) { Used = used; Allocation = allocation; }
		public ulong Used { get; }
		public SpaceAllocation Allocation { get; }
	}
}
