/*
 * Groups one product's info, messages, images, communication, environment and installation parts
 * with its UI culture, which alone among these members can also be set.
 */
using System.Globalization;

namespace Net.Tortevik.DorneDex.Provider.Business
{
    public interface IProductProvider
    {
        IProductInfo ProductInfo { get; }
        IProductMessages ProductMessages { get; }
        IProductImages ProductImages { get; }
        ProviderPoint ProviderPoint { get; }

        ICommunicationInfo CommunicationInfo { get; }
        IEnvironmentInfo EnvironmentInfo { get; }
        IProductInstallationActions ProductInstallationActions { get; }
        CultureInfo CurrentUiCulture { get; set; }
    }
}
