namespace IxraTix.Core.Interfaces;

/// <summary>
/// Interface for communicating with the haptic feedback device plugin.
/// </summary>
public interface IHapticClient : IDisposable
{
    /// <summary>
    /// Triggers a haptic pattern on the connected device.
    /// </summary>
    /// <param name="patternName">Name of the haptic pattern to trigger (e.g., "sharp_collision")</param>
    /// <returns>True if the triggerHaptic call succeeded</returns>
    Task<bool> TriggerHapticAsync(string patternName);

    /// <summary>
    /// Event raised when the connection state changes.
    /// </summary>
    event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

    /// <summary>
    /// Whether the client is currently connected to the plugin.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Checks if the plugin is currently available and responding.
    /// </summary>
    Task<bool> IsPluginAvailableAsync();

    /// <summary>
    /// Gets the current plugin status from the device.
    /// </summary>
    Task<PluginStatus> GetPluginStatusAsync();
}
