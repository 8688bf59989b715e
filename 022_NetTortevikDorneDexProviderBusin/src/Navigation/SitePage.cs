/*
 * Names the site pages that GetSitePageLocation can build an address for.
 */
namespace Net.Tortevik.DorneDex.Provider.Business.Navigation
{
    public enum SitePage
    {
        Dashboard,
        SecretKeyPage,
        ClientSettings,
        Computers,
        ThankYou
    }
}
