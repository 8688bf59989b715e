namespace DorneDex.Data.Common;

/// <summary>
/// Defines the available Monitoring Feature types.
/// </summary>
public enum MonitoringFeatureType : short
{
    /// <summary>
    /// Monitoring is allowed.
    /// </summary>
    AllowMonitoring = 1,
}
