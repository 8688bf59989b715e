/*
 * Decides whether an application security state needs syncing by negating its IsSynced flag. A
 * null state throws ArgumentNullException instead of returning a result.
 */
using Tortevik.Net.DorneDex.Service.State.States;
using System;

namespace Tortevik.Net.DorneDex.Service.Account.Content
{
    internal static class AppSecurityStateExt
    {
        public static bool NeedToSync(this AppSecurityState appSecurityState)
        {
            if (appSecurityState == null)
            {
                throw new ArgumentNullException(nameof(appSecurityState), $"Can't check if the application security state should be synced.");
            }

            return !appSecurityState.IsSynced;
        }
    }
}
