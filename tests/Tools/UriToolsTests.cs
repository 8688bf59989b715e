using System;
using Net.Tortevik.DorneDex.Tools.Uri;
using Xunit;

namespace Tests.Tools
{
	public class UriToolsTests
	{
		[Theory]
		[InlineData("https://api.example.com", true)]
		[InlineData("http://localhost:8080/", false)]
		[InlineData("https://a--b.example.com", false)]
		[InlineData("ftp://files.example.com", false)]
		[InlineData("https://xn--p1ai.xn--p1ai", true)]
		public void IsWellFormed_AcceptsOnlyDottedHostsOfTheGivenSchemes(string uri, bool expected)
		{
			Assert.Equal(expected, UriTools.IsWellFormed(uri, "http", "https"));
		}

		[Fact]
		public void IsWellFormed_WithoutSchemes_Throws()
		{
			// At least one scheme must be given.
			Assert.Throws<ArgumentException>(() => UriTools.IsWellFormed("https://example.com"));
		}
	}
}
