/*
 * Describes one product's branding, web addresses and feature switches as read-only values, plus
 * methods that build page addresses from their arguments; its ProductProvider property points back
 * to the provider that groups it with the product's messages, images and other parts.
 */
namespace Net.Tortevik.DorneDex.Provider.Business
{
    public interface IProductInfo
    {
        string ProducerName { get; }
        string ProductName { get; }
        string ProductShortName { get; }
        string ServiceName { get; }
        int ProducerId { get; }
        string ServiceMailFrom { get; }
        string ServiceHomePage { get; }
        string SupportHomePage { get; }
        string DownloadPage { get; }
        string BuyPage { get; }
        string FeaturesPage { get; }
        string LicensePage { get; }
        string ThankYouPage { get; }
        string OriginalServiceHomePage { get; }
        /// <summary>
        /// Takes the home page to build on, which site page to point at and any number of
        /// name/value query pairs; callers may pass no pairs at all.
        /// </summary>
        string GetSitePageLocation(string homePage, Navigation.SitePage sitePage, params System.Collections.Generic.KeyValuePair<string, string>[] queryPairs);
        string ServiceLogPage(int agentId, string agentName, string agentKey);
        string GetJobCreatePage(string agentKey);
        string SoftwareUpdateGuid { get; }
        string SoftwareUpdateFolder { get; }

        IProductProvider ProductProvider { get; }

        string Copyright { get; }
        string CopyrightSecurityText { get; }
        string BlogHomePage { get; }
        string SubscriptionInfoPage { get; }
        /// <summary>
        /// Both the application key and the message text are passed in to build the help address.
        /// </summary>
        string GetSupportHelpPage(string appKey, string message);
        bool IsBlogLinksAvailable { get; }
        string KnowlegeBasePageFormat { get; }
        bool IsAllowEditJobs { get; }
    }
}
