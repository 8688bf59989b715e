/*
 * Holds a fixed table that maps S3 location constraint codes to endpoint host names and readable
 * region names. The constants name each code, and the static Items property builds the list once,
 * on first access, under a lock. After that it hands back that same list instance. Entries can't
 * change after construction because their setters are private.
 */
namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
    internal class S3Endpoint
    {
        public const string EndpointLocationUs = "US";
        public const string EndpointLocationUsWest1 = "us-west-1";
        public const string EndpointLocationUsWest2 = "us-west-2";
        public const string EndpointLocationEu = "EU";
        public const string EndpointLocationEuWest1 = "eu-west-1";
        public const string EndpointLocationEuCentral1 = "eu-central-1";
        public const string EndpointLocationApSouthEast1 = "ap-southeast-1";
        public const string EndpointLocationApSouthEast2 = "ap-southeast-2";
        public const string EndpointLocationApNorthEast1 = "ap-northeast-1";
        public const string EndpointLocationSaEast1 = "sa-east-1";

        /// <summary>
        /// Guards the one-time construction of the list so that concurrent first callers build it
        /// only once.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Volatile, so a thread that reads it outside the lock sees either null or the fully built
        /// list. It stays null until Items is first read.
        /// </summary>
        private static volatile System.Collections.Generic.List<S3Endpoint> _items;


        public S3Endpoint(string locationConstraint, string endpoint, string region)
        {
            LocationConstraint = locationConstraint;
            Endpoint = endpoint;
            Region = region;
        }

        public string LocationConstraint { get; private set; }
        public string Endpoint { get; private set; }
        public string Region { get; private set; }

        public static System.Collections.Generic.List<S3Endpoint> Items
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the list exists. The
                // inner check stops a thread that waited on the lock from building a second list.
                if (_items == null)
                {
                    lock (SyncRoot)
                    {
                        if (_items == null)
                        {
                            // Filled in a local variable and published only when complete, so no
                            // reader ever sees a partly filled list.
                            var items = new System.Collections.Generic.List<S3Endpoint>();
                            items.Add(new S3Endpoint(EndpointLocationUs, "s3.amazonaws.com", "US Standard"));
                            items.Add(new S3Endpoint(EndpointLocationUsWest2, "s3-us-west-2.amazonaws.com", "US West (Oregon)"));
                            items.Add(new S3Endpoint(EndpointLocationUsWest1, "s3-us-west-1.amazonaws.com", "US West (Northern California)"));
                            // "EU" and "eu-west-1" both get the same host and region name, so
                            // either code resolves to Ireland.
                            items.Add(new S3Endpoint(EndpointLocationEu, "s3-eu-west-1.amazonaws.com", "EU (Ireland)"));
                            items.Add(new S3Endpoint(EndpointLocationEuWest1, "s3-eu-west-1.amazonaws.com", "EU (Ireland)"));
                            items.Add(new S3Endpoint(EndpointLocationEuCentral1, "s3-eu-central-1.amazonaws.com", "EU (Frankfurt)"));
                            items.Add(new S3Endpoint(EndpointLocationApSouthEast1, "s3-ap-southeast-1.amazonaws.com", "Asia Pacific (Singapore)"));
                            items.Add(new S3Endpoint(EndpointLocationApNorthEast1, "s3-ap-northeast-1.amazonaws.com", "Asia Pacific (Tokyo)"));
                            items.Add(new S3Endpoint(EndpointLocationSaEast1, "s3-sa-east-1.amazonaws.com", "South America (Sao Paulo)"));
                            items.Add(new S3Endpoint(EndpointLocationApSouthEast2, "s3-ap-southeast-2.amazonaws.com", "Asia Pacific (Sydney)"));
                            _items = items;
                        }
                    }
                }

                // Entries keep the order they were added in, which is neither alphabetical nor
                // grouped by constant order.
                return _items;
            }
        }
    }
}
