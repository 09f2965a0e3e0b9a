/*
 * Carries a connection change, with an optional error message and a UTC timestamp taken when the
 * instance is built. Also defines a plain record of a plugin's status text, name and version.
 */
using IxraTix.Core.Models;

namespace IxraTix.Core.Interfaces;

public class ConnectionStateChangedEventArgs : EventArgs
{
    public bool IsConnected { get; init; }
    public string? ErrorMessage { get; init; }
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;
}

public class PluginStatus
{
    public string Status { get; init; } = string.Empty;
    public string PluginName { get; init; } = string.Empty;
    public string Version { get; init; } = string.Empty;
}
