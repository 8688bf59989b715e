/*
 * Builds the support page address for a license state by appending the account's email and name as
 * escaped query parameters; for example, a space in a name becomes %20.
 */
using System;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace Tortevik.Net.DorneDex.Service.State.States.Ext
{
    public static class PrinoraLicenseExternal
    {
        public static string GetSupportUrl(this PrinoraLicenseState state)
        {
            // A null state, or one without AccountInfo, falls back to the bare home page, and a
            // null email or name becomes an empty parameter value.
            if (state?.AccountInfo != null)
            {
                return ProductProvider.ProductInfo.SupportHomePage + "?email=" + Uri.EscapeDataString(state.AccountInfo.Email ?? string.Empty) + "&name=" + Uri.EscapeDataString(state.AccountInfo.Name ?? string.Empty);
            }

            return ProductProvider.ProductInfo.SupportHomePage;
        }
    }
}
