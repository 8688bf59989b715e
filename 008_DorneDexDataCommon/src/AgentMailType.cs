namespace DorneDex.Data.Common;

/// <summary>
/// Communicate Types between server and agent.
/// </summary>
public enum AgentMailType : short
{
    /// <summary>
    /// ChangeConnectionToSqlServer
    /// </summary>
    ChangeConnectionToSqlServer,
}
