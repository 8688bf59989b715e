using Net.Tortevik.DorneDex.Defs.Communication;
using Xunit;

namespace Tests.Defs
{
	public class UserCredentialsTests
	{
		/// <summary>
		/// A separator at the very start or end leaves the whole text as the user and no domain.
		/// Null gives two empty strings.
		/// </summary>
		[Theory]
		[InlineData(@"CORP\ann", "ann", "CORP")]
		[InlineData("ann@corp.example", "ann", "corp.example")]
		[InlineData(@"\ann", @"\ann", "")]
		[InlineData("ann@", "ann@", "")]
		[InlineData("", "", "")]
		[InlineData(null, "", "")]
		public void ExtractUserData_SplitsDomainAndUser(string fullName, string user, string domain)
		{
			UserCredentials.ExtractUserData(fullName, out var userName, out var domainName);

			Assert.Equal(user, userName);
			Assert.Equal(domain, domainName);
		}

		/// <summary>
		/// With an empty user, CombineUserName still writes "CORP\", while FullUserName gives null.
		/// </summary>
		[Theory]
		[InlineData("CORP", "ann", @"CORP\ann", @"CORP\ann")]
		[InlineData("", "ann", "ann", "ann")]
		[InlineData("CORP", "", @"CORP\", null)]
		[InlineData("", "", "", null)]
		public void CombineUserName_AndFullUserName_DifferOnlyForAnEmptyUser(string domain, string user, string combined, string full)
		{
			Assert.Equal(combined, UserCredentials.CombineUserName(domain, user));
			Assert.Equal(full, new UserCredentials(domain, user, "pw").FullUserName());
		}
	}
}
