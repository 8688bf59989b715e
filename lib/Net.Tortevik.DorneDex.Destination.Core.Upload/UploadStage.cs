namespace Net.Tortevik.DorneDex.Destination.Core.Upload
{
    /// <summary>
    /// Stage of a file upload reported with FileUploadProgress. Start and Finish (= Complete) are
    /// raised by FileHandlerBase around each upload; the names the destinations use while data is
    /// sent (Inited, Uploading, Run, ...) all mean Progress, so a listener filtering on Progress sees
    /// every destination's transfer.
    /// </summary>
    public enum UploadStage
    {
        Start = 0,
        Progress = 1,
        InProgress = Progress,
        Inited = Progress,
        Uploading = Progress,
        Run = Progress,
        ExecuteUpload = Progress,
        Copying = Progress,
        Finalization = Progress,
        Finish = 2,
        Complete = Finish
    }
}
