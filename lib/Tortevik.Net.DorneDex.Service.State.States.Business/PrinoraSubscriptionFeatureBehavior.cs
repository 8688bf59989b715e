namespace Tortevik.Net.DorneDex.Service.State.States.Business
{
    /// <summary>
    /// How the service treats a subscription feature. LicenseExternal converts the web value by a
    /// numeric cast, so the values are those of the web client's enum.
    /// </summary>
    public enum PrinoraSubscriptionFeatureBehavior
    {
        None = 0,
        Allow = 1,
        Warning = 2,
        ForbiddenContinue = 3,
        ForbiddenNoDisplay = 4,
        ForbiddenStop = 5,
    }
}
