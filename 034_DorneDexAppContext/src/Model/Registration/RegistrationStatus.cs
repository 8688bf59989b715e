namespace DorneDex.App.Context.Model.Registration
{
  /// <summary>
  /// User registration status.
  /// </summary>
  public enum RegistrationStatus : byte
  {
    /// <summary>
    /// Unknown registration status.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Loading.
    /// </summary>
    Loading,

    /// <summary>
    /// Unregistered.
    /// </summary>
    Unregistered,

    /// <summary>
    /// Registering.
    /// Registered: No.
    /// Command: Register.
    /// </summary>
    Registering,

    /// <summary>
    /// Registered.
    /// Registered: On current machine.
    /// Command: Unregister.
    /// </summary>
    Registered,

    /// <summary>
    /// Unregistering.
    /// </summary>
    Unregistering,

    /// <summary>
    /// Error.
    /// An error occured while cheking status.
    /// </summary>
    Error,

    /// <summary>
    /// NT Service not installed, or not running.
    /// </summary>
    NtServiceOffline,

    /// <summary>
    /// Password needed for the account.
    /// </summary>
    PasswordNeeded,

    /// <summary>
    /// Invalid password for the account.
    /// </summary>
    InvalidPassword,

    /// <summary>
    /// The web service is under maintenance.
    /// </summary>
    ServerMaintenance,

    /// <summary>
    /// Registered; the machine name or licence is being edited, or the app closes.
    /// </summary>
    EditMachineOrLicenseOrClose,

    Inactive,

    Removed,

    StandBy,

    Suspended
  }
}
