namespace IxraTix.Core.Interfaces;

/// <summary>
/// Types of state changes that can occur in the application.
/// </summary>
public enum StateChangeType
{
    /// <summary>
    /// Master enable/disable toggle changed.
    /// </summary>
    MasterToggle,

    /// <summary>
    /// Active profile changed.
    /// </summary>
    ProfileChanged,

    /// <summary>
    /// License state changed.
    /// </summary>
    LicenseChanged,

    /// <summary>
    /// Plugin connection state changed.
    /// </summary>
    PluginConnection
}
