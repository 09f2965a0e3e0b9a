namespace IxraTix.Core.Interfaces;

/// <summary>
/// Event args for keyboard key down and key up events.
/// </summary>
public class KeyEventArgs : EventArgs
{
    public VirtualKey Key { get; init; }
    /// <summary>
    /// True for auto-repeat down events while the key stays held.
    /// </summary>
    public bool IsRepeat { get; init; }
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;
}

/// <summary>
/// Event args for mouse button down and button up events.
/// </summary>
public class MouseEventArgs : EventArgs
{
    public MouseButton Button { get; init; }
    /// <summary>
    /// The pointer position at the time of the button event.
    /// </summary>
    public int X { get; init; }
    public int Y { get; init; }
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;
}
