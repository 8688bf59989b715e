using System;
using Net.Tortevik.DorneDex.Tools.Update;
using Xunit;

namespace Tests.Tools
{
	public class UpdateRequestHelperTests
	{
		[Theory]
		[InlineData("key-1", "Tortevik", "auto")]
		[InlineData("key-2", "Tortevik", null)]
		public void DorneDexUpdateToken_RoundTrips(string appKey, string producer, string mode)
		{
			var token = UpdateRequestHelper.GetDorneDexUpdateToken(appKey, producer, mode);

			Assert.Equal(appKey, UpdateRequestHelper.DecodeDorneDexUpdateToken(token, out var decodedProducer, out var decodedMode));
			Assert.Equal(producer, decodedProducer);
			// A null mode comes back as an empty string, so null does not round-trip exactly.
			Assert.Equal(mode ?? "", decodedMode);
		}

		[Fact]
		public void PrinoraUpdateToken_CarriesTheSignedGuidAndMode()
		{
			var guid = Guid.NewGuid();

			var info = UpdateRequestHelper.DecodePrinoraUpdateToken(UpdateRequestHelper.GetPrinoraUpdateToken(guid, "manually"));

			Assert.Equal("manually", info.Mode);
			// A token made from a guid decodes as not stable.
			Assert.Equal(false, info.Stable);
			// The sign depends on the guid, so two guids give different signs.
			Assert.NotEqual(UpdateRequestHelper.DecodePrinoraUpdateToken(UpdateRequestHelper.GetPrinoraUpdateToken(Guid.NewGuid(), "manually")).Sign, info.Sign);
			// The sign alone, decoded as a token, decodes as stable.
			Assert.Equal(true, UpdateRequestHelper.DecodePrinoraUpdateToken(info.Sign).Stable);
		}
	}
}
