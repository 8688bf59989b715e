using System;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// How long backups are kept on a destination: months plus days; zero in both keeps them for
    /// ever.
    /// </summary>
    public interface IKeepInfo
    {
        int KeepMonths { get; set; }

        int KeepDays { get; set; }

        /// <summary>
        /// The keep period counted back from now; null when backups are kept for ever.
        /// </summary>
        TimeSpan? GetTimeSpan();

        /// <summary>
        /// Backups made before the returned moment are expired at <paramref name="date"/>; null
        /// when backups are kept for ever.
        /// </summary>
        DateTime? GetExpiration(DateTime date);

        /// <summary>
        /// GetExpiration for the current UTC time.
        /// </summary>
        DateTime? GetExpirationUtc();
    }
}
