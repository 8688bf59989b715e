/*
 * Describes Amazon S3 regional endpoints and keeps one shared, lazily built catalogue of them.
 * Each S3Endpoint pairs a region code with a host name, a display name, a region for request
 * signing, and a visibility flag, drawing on the region code and display name constants declared
 * here. Items builds the list once under a lock and then hands the same list to every caller.
 * Callers can find an entry with EqualsByRegion, which also consults AlterRerions, or with
 * EqualsByRegionName. Two entries built with IsVisible false, coded US and EU, are cross-linked
 * through AlterRerions with us-east-1 and eu-west-1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Net.Tortevik.DorneDex.Destination.Defs.Meta.AmazonS3
{
    public class S3Endpoint
    {
        /// <summary>
        /// Lock object that makes sure only one thread builds the catalogue.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Stays null until Items first runs. It is marked volatile so that a thread reading it
        /// outside the lock sees either null or the finished list.
        /// </summary>
        private static volatile List<S3Endpoint> _items;

        #region Domains

        /// <summary>
        /// Endpoints for the two China regions end in the .com.cn domain, while every other
        /// endpoint in Items ends in amazonaws.com.
        /// </summary>
        public const string AmazonAwsComDomain = "amazonaws.com";
        public const string AmazonAwsCnDomain = "amazonaws.com.cn";

        #endregion

        #region EndpointRegions

        /// <summary>
        /// The code US has its own display name, "US Standard", which only the hidden US entry in
        /// Items uses.
        /// </summary>
        public const string EndpointRegionUs = "US";
        public const string RegionNameUs = "US Standard";

        public const string EndpointRegionUsEast1 = "us-east-1";
        public const string RegionNameUsEast1 = "US East (N. Virginia)";

        public const string EndpointRegionUsEast2 = "us-east-2";
        public const string RegionNameUsEast2 = "US East (Ohio)";

        public const string EndpointRegionUsWest1 = "us-west-1";
        public const string RegionNameUsWest1 = "US West (N. California)";

        public const string EndpointRegionUsWest2 = "us-west-2";
        public const string RegionNameUsWest2 = "US West (Oregon)";

        public const string EndpointRegionCanadaCentral1 = "ca-central-1";
        public const string RegionNameCanadaCentral1 = "Canada (Central)";

        /// <summary>
        /// EU has no display name constant of its own, so the hidden EU entry in Items is built
        /// with RegionNameEuWest1.
        /// </summary>
        public const string EndpointRegionEu = "EU";

        public const string EndpointRegionEuWest1 = "eu-west-1";
        public const string RegionNameEuWest1 = "EU (Ireland)";

        public const string EndpointRegionEuWest2 = "eu-west-2";
        public const string RegionNameEuWest2 = "EU (London)";

        public const string EndpointRegionEuSouth1 = "eu-south-1";
        public const string RegionNameEuSouth1 = "Europe (Milan)";

        public const string EndpointRegionEuWest3 = "eu-west-3";
        public const string RegionNameEuWest3 = "EU (Paris)";

        public const string EndpointRegionEuSouth2 = "eu-south-2";
        public const string RegionNameEuSouth2 = "Europe (Spain)";

        public const string EndpointRegionEuNorth1 = "eu-north-1";
        public const string RegionNameEuNorth1 = "EU (Stockholm)";

        public const string EndpointRegionEuCentral2 = "eu-central-2";
        public const string RegionNameEuCentral2 = "Europe (Zurich)";

        public const string EndpointRegionEuCentral1 = "eu-central-1";
        public const string RegionNameEuCentral1 = "EU (Frankfurt)";

        public const string EndpointRegionIlCentral1 = "il-central-1";
        public const string RegionNameIlCentral1 = "Israel (Tel Aviv)";

        public const string EndpointRegionApSouth1 = "ap-south-1";
        public const string RegionNameApSouth1 = "Asia Pacific (Mumbai)";

        public const string EndpointRegionApSouthEast1 = "ap-southeast-1";
        public const string RegionNameApSouthEast1 = "Asia Pacific (Singapore)";

        public const string EndpointRegionApSouthEast2 = "ap-southeast-2";
        public const string RegionNameApSouthEast2 = "Asia Pacific (Sydney)";

        public const string EndpointRegionApNorthEast1 = "ap-northeast-1";
        public const string RegionNameApNorthEast1 = "Asia Pacific (Tokyo)";

        public const string EndpointRegionApNorthEast2 = "ap-northeast-2";
        public const string RegionNameApNorthEast2 = "Asia Pacific (Seoul)";

        public const string EndpointRegionApNorthEast3 = "ap-northeast-3";
        public const string RegionNameApNorthEast3 = "Asia Pacific (Osaka-Local)";

        public const string EndpointRegionApEast1 = "ap-east-1";
        public const string RegionNameApEast1 = "Asia Pacific (Hong Kong)";

        public const string EndpointRegionApSouth2 = "ap-south-2";
        public const string RegionNameApSouth2 = "Asia Pacific (Hyderabad)";

        public const string EndpointRegionApSouthEast3 = "ap-southeast-3";
        public const string RegionNameApSouthEast3 = "Asia Pacific (Jakarta)";

        public const string EndpointRegionApSouthEast4 = "ap-southeast-4";
        public const string RegionNameApSouthEast4 = "Asia Pacific (Melbourne)";

        public const string EndpointRegionSaEast1 = "sa-east-1";
        public const string RegionNameSaEast1 = "South America (Sao Paulo)";

        public const string EndpointRegionChinaBeijing1 = "cn-north-1";
        public const string RegionNameChinaBeijing1 = "China (Beijing)";

        public const string EndpointRegionChinaNorthWest1 = "cn-northwest-1";
        public const string RegionNameChinaNorthWest1 = "China (Ningxia)";

        public const string EndpointRegionMeSouth1 = "me-south-1";
        public const string RegionNameMeSouth1 = "Middle East (Bahrain)";

        public const string EndpointRegionMeCentral1 = "me-central-1";
        public const string RegionNameMeCentral1 = "Middle East (UAE)";

        public const string EndpointRegionAfSouth1 = "af-south-1";
        public const string RegionNameAfSouth1 = "Africa (Cape Town)";

        public const string EndpointRegionUsGovEast1 = "us-gov-east-1";
		public const string RegionNameUsGovEast1 = "AWS GovCloud (US-East)";

		public const string EndpointRegionUsGovWest1 = "us-gov-west-1";
		public const string RegionNameUsGovWest1 = "AWS GovCloud (US-West)";

		#endregion

		/// <summary>
		/// Passes region as the authentication region as well. For example, new
		/// S3Endpoint("us-west-2", host, name) signs for us-west-2, and only the five-argument form
		/// can sign for a different region.
		/// </summary>
		public S3Endpoint(string region, string endpoint, string regionName, bool isVisible = true)
            : this(region, endpoint, regionName, region, isVisible)
        {
        }

        /// <summary>
        /// Region, endpoint and regionName are required and throw ArgumentNullException when null.
        /// authenticationRegion is stored as given, so it may be null.
        /// </summary>
        public S3Endpoint(string region, string endpoint, string regionName, string authenticationRegion, bool isVisible = true)
        {
            Region = region ?? throw new ArgumentNullException(nameof(region));
            Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            RegionName = regionName ?? throw new ArgumentNullException(nameof(regionName));
            AuthenticationRegion = authenticationRegion;
            IsVisible = isVisible;
        }

        public string Region { get; }

        /// <summary>
        /// Extra region codes that EqualsByRegion also accepts. It is null unless set by an object
        /// initializer, and both checks guard it with ?. so that null counts as no match.
        /// </summary>
        public string[] AlterRerions { get; set; }

        public string Endpoint { get; }

        public string RegionName { get; }

        /// <summary>
        /// Differs from Region only for the hidden entries in Items: US signs as us-east-1 and EU
        /// signs as eu-west-1.
        /// </summary>
        public string AuthenticationRegion { get; }

        /// <summary>
        /// Only the US and EU entries in Items are built with false. The flag is only stored here
        /// and does not affect lookups.
        /// </summary>
        public bool IsVisible { get; }

        public bool EqualsByRegion(string value)
        {
            // The first pass compares Region ignoring case and AlterRerions by exact ordinal
            // match. For example, on the EU entry, "eu" matches Region at once. "EU-WEST-1" fails
            // both parts of this pass and is caught only by the second pass.
            var equals =
                    Region.Equals(value, StringComparison.InvariantCultureIgnoreCase) ||
                    AlterRerions?.Any(x => x == value) == true;

            if (!equals)
            {
                // The second pass repeats the AlterRerions check ignoring case, so "EU-WEST-1"
                // matches the EU entry's "eu-west-1". A null value never matches, because both
                // Equals calls return false for null.
                equals = AlterRerions?.Any(x => x.Equals(value, StringComparison.InvariantCultureIgnoreCase)) == true;
            }

            return equals;
        }

        public bool EqualsByRegionName(string value)
        {
            // Compares only the display name, ignoring case. The EU and eu-west-1 entries share
            // "EU (Ireland)", so both match that value.
            return RegionName.Equals(value, StringComparison.InvariantCultureIgnoreCase);
        }

        public override string ToString()
        {
            // Gives, for example, "Region:us-west-2; Endpoint:s3.us-west-2.amazonaws.com;
            // RegionName:US West (Oregon); AuthenticationRegion:us-west-2".
            return $"Region:{Region}; Endpoint:{Endpoint}; RegionName:{RegionName}; AuthenticationRegion:{AuthenticationRegion}";
        }

        public static List<S3Endpoint> Items
        {
            get
            {
                // This check outside the lock lets every call after the catalogue is built skip
                // locking.
                if (_items == null)
                {
                    lock (SyncRoot)
                    {
                        // The check is repeated inside the lock, so a thread that waited while
                        // another built the list does not build it a second time.
                        if (_items == null)
                        {
                            // https://docs.aws.amazon.com/general/latest/gr/s3.html

                            var items = new List<S3Endpoint>(capacity: 34)
                            {
                                new S3Endpoint(
									EndpointRegionUs, 
									"s3.amazonaws.com", 
									RegionNameUs,
									EndpointRegionUsEast1, false)
                                {
                                    // The hidden US entry and the visible us-east-1 entry share
                                    // host s3.amazonaws.com. Through their AlterRerions,
                                    // EqualsByRegion with "US" or "us-east-1" matches both
                                    // entries, so a first-match search in list order returns this
                                    // hidden entry. Only the us-east-1 entry, whose list contains
                                    // string.Empty, also matches an empty string. The same
                                    // ordering holds for EU, which precedes eu-west-1.
                                    AlterRerions = new []{ EndpointRegionUsEast1}
                                },

                                new S3Endpoint(
									EndpointRegionUsEast2, 
									"s3.us-east-2.amazonaws.com",
									RegionNameUsEast2),

								new S3Endpoint(
									EndpointRegionUsEast1,
									"s3.amazonaws.com",
									RegionNameUsEast1)
								{
									AlterRerions = new[] { string.Empty, EndpointRegionUs }
								},

                                new S3Endpoint(
									EndpointRegionUsWest1, 
									"s3.us-west-1.amazonaws.com",
									RegionNameUsWest1),

                                new S3Endpoint(
									EndpointRegionUsWest2, 
									"s3.us-west-2.amazonaws.com",
									RegionNameUsWest2),

								new S3Endpoint(
									EndpointRegionAfSouth1,
									"s3.af-south-1.amazonaws.com",
									RegionNameAfSouth1),

								new S3Endpoint(
									EndpointRegionApEast1,
									"s3.ap-east-1.amazonaws.com",
									RegionNameApEast1),

								new S3Endpoint(
									EndpointRegionApSouth2,
									"s3.ap-south-2.amazonaws.com",
									RegionNameApSouth2),

								new S3Endpoint(
									EndpointRegionApSouthEast3,
									"s3.ap-southeast-3.amazonaws.com",
									RegionNameApSouthEast3),

								new S3Endpoint(
									EndpointRegionApSouthEast4,
									"s3.ap-southeast-4.amazonaws.com",
									RegionNameApSouthEast4),

								new S3Endpoint(
									EndpointRegionApSouth1,
									"s3.ap-south-1.amazonaws.com",
									RegionNameApSouth1),

								new S3Endpoint(
									EndpointRegionApNorthEast3,
									"s3.ap-northeast-3.amazonaws.com",
									RegionNameApNorthEast3),

								new S3Endpoint(
									EndpointRegionApNorthEast2,
									"s3.ap-northeast-2.amazonaws.com",
									RegionNameApNorthEast2),

								new S3Endpoint(
									EndpointRegionApSouthEast1,
									"s3.ap-southeast-1.amazonaws.com",
									RegionNameApSouthEast1),

								new S3Endpoint(
									EndpointRegionApSouthEast2,
									"s3.ap-southeast-2.amazonaws.com",
									RegionNameApSouthEast2),

								new S3Endpoint(
									EndpointRegionApNorthEast1,
									"s3.ap-northeast-1.amazonaws.com",
									RegionNameApNorthEast1),

                                new S3Endpoint(
									EndpointRegionCanadaCentral1, 
									"s3.ca-central-1.amazonaws.com",
									RegionNameCanadaCentral1),

								new S3Endpoint(
									EndpointRegionEuCentral1, 
									"s3.eu-central-1.amazonaws.com",
									RegionNameEuCentral1),

								new S3Endpoint(
									EndpointRegionEu, 
									"s3.eu-west-1.amazonaws.com",
									RegionNameEuWest1,
									EndpointRegionEuWest1, false)
								{
									AlterRerions = new[] { EndpointRegionEuWest1 }
								},

								new S3Endpoint(
									EndpointRegionEuWest1, 
									"s3.eu-west-1.amazonaws.com",
									RegionNameEuWest1)
								{
									AlterRerions = new[] { EndpointRegionEu }
                                },

								new S3Endpoint(
									EndpointRegionEuWest2, 
									"s3.eu-west-2.amazonaws.com",
									RegionNameEuWest2),

								new S3Endpoint(
									EndpointRegionEuSouth1,
									"s3.eu-south-1.amazonaws.com",
									RegionNameEuSouth1),

								new S3Endpoint(
									EndpointRegionEuWest3, 
									"s3.eu-west-3.amazonaws.com",
									RegionNameEuWest3),

								new S3Endpoint(
									EndpointRegionEuSouth2,
									"s3.eu-south-2.amazonaws.com",
									RegionNameEuSouth2),

								new S3Endpoint(
									EndpointRegionEuNorth1,
									"s3.eu-north-1.amazonaws.com",
									RegionNameEuNorth1),

								new S3Endpoint(
									EndpointRegionEuCentral2,
									"s3.eu-central-2.amazonaws.com",
									RegionNameEuCentral2),

								new S3Endpoint(
									EndpointRegionIlCentral1,
									"s3.il-central-1.amazonaws.com",
									RegionNameIlCentral1),

								new S3Endpoint(
									EndpointRegionMeSouth1,
									"s3.me-south-1.amazonaws.com",
									RegionNameMeSouth1),

								new S3Endpoint(
									EndpointRegionMeCentral1,
									"s3.me-central-1.amazonaws.com",
									RegionNameMeCentral1),

                                new S3Endpoint(
									EndpointRegionSaEast1, 
									"s3.sa-east-1.amazonaws.com",
									RegionNameSaEast1),

								new S3Endpoint(
									EndpointRegionChinaBeijing1, 
									"s3.cn-north-1.amazonaws.com.cn",
									RegionNameChinaBeijing1),

								new S3Endpoint(
									EndpointRegionChinaNorthWest1, 
									"s3.cn-northwest-1.amazonaws.com.cn",
									RegionNameChinaNorthWest1),

								new S3Endpoint(
									EndpointRegionUsGovEast1,
									"s3.us-gov-east-1.amazonaws.com",
									RegionNameUsGovEast1),

								new S3Endpoint(
									EndpointRegionUsGovWest1,
									"s3.us-gov-west-1.amazonaws.com",
									RegionNameUsGovWest1),
                            };

                            // The field is assigned only after all 34 entries, the count given as
                            // capacity, are in the list. This keeps the unlocked read above from
                            // ever seeing a half-filled list.
                            _items = items;
                        }
                    }
                }

                // Every call returns the same List instance. A caller that adds, removes or
                // reorders entries therefore changes the catalogue, and its match order, for all
                // other callers.
                return _items;
            }
        }
    }
}
