/*
 * Handler answers to an upload failure: rethrow, return quietly, or retry.
 */
namespace DorneDex.Destination.Dropbox.Business {
    public enum ErrorAction {
        Error,
        Abort,
        Retry
    }
}
