/*
 * Holds three settable long values, Shared, Quota and Normal, and has no logic of its own.
 */
namespace DorneDex.Destination.Dropbox.Business {
    public class QuotaInfo {

        #region Construction

        public QuotaInfo() {
        }

        #endregion

        #region Properties

        public long Shared { get; set; }

        public long Quota { get; set; }

        public long Normal { get; set; }

        #endregion
    }
}
