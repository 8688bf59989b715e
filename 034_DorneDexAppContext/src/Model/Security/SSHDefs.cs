namespace DorneDex.App.Context.Model.Security
{
  /// <summary>
  /// SSH definitions.
  /// </summary>
  public static class SSHDefs
  {
    /// <summary>
    /// SSH key max length.
    /// </summary>
    public const int SshKeyMaxLength = 5120;
  }
}
