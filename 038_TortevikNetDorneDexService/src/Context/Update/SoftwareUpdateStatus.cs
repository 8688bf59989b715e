/*
 * Four software update states, numbered implicitly from 0 to 3.
 */
namespace Tortevik.Net.DorneDex.Service.Context.Update
{
    public enum SoftwareUpdateStatus
    {
        Nothing,
        NeedToInstall,
        LockedToInstall,
        Installing
    }
}
