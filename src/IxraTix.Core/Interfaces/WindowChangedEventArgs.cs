namespace IxraTix.Core.Interfaces;

/// <summary>
/// Event args raised when the foreground window changes.
/// </summary>
public class WindowChangedEventArgs : EventArgs
{
    /// <summary>
    /// Any field may be null when the foreground process cannot be read.
    /// </summary>
    public string? ProcessName { get; init; }
    public string? ProcessPath { get; init; }
    public string? WindowTitle { get; init; }
    public nint WindowHandle { get; init; }
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;
}
