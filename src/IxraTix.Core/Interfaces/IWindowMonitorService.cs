namespace IxraTix.Core.Interfaces;

/// <summary>
/// Interface for monitoring the active foreground window.
/// Polls the Windows API to detect when the active process changes.
/// </summary>
public interface IWindowMonitorService : IDisposable
{
    /// <summary>
    /// Event fired when the active foreground window changes.
    /// </summary>
    event EventHandler<WindowChangedEventArgs> ActiveWindowChanged;

    /// <summary>
    /// Gets the name of the current foreground process.
    /// </summary>
    string? CurrentProcessName { get; }

    /// <summary>
    /// Gets the full file path of the current foreground process.
    /// </summary>
    string? CurrentProcessPath { get; }

    /// <summary>
    /// Starts monitoring the active window.
    /// </summary>
    /// <param name="pollingIntervalMs">Interval between polls in milliseconds (default 100ms)</param>
    void Start(int pollingIntervalMs = 100);

    /// <summary>
    /// Stops monitoring the active window.
    /// </summary>
    void Stop();
}
