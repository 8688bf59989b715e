namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// The product a job runs in (the producer's, the product's and its short name), as the
    /// destinations see it through the job context.
    /// </summary>
    public class ProductInfo
    {
        public ProductInfo(string producerName, string productName, string productShortName)
        {
            ProducerName = producerName;
            ProductName = productName;
            ProductShortName = productShortName;
        }

        public string ProducerName { get; }

        public string ProductName { get; }

        public string ProductShortName { get; }

        public override string ToString()
        {
            return $"{ProducerName} {ProductName} ({ProductShortName})";
        }
    }
}
