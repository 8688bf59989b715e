/*
 * Three integer constants for license update timing; their units are not stated.
 */
namespace Tortevik.Net.DorneDex.Service.PRINORA.License
{
    public static class LicenseDefs
    {
        public const int IntervalOfLicenseUpdate = 82800;
        public const int DelayFirstUpdateLicenseAfterAppStart = 10;
        public const int MinDelayOfLicenseUpdate = 14400;
    }
}
