namespace IxraTix.Core.Interfaces;

/// <summary>
/// Interface for low-level input hooking service.
/// </summary>
public interface IInputHookService : IDisposable
{
    /// <summary>
    /// Event raised when a key is pressed down.
    /// </summary>
    event EventHandler<KeyEventArgs>? KeyDown;

    /// <summary>
    /// Event raised when a key is released.
    /// </summary>
    event EventHandler<KeyEventArgs>? KeyUp;

    /// <summary>
    /// Event raised when a mouse button is pressed down.
    /// </summary>
    event EventHandler<MouseEventArgs>? MouseDown;

    /// <summary>
    /// Event raised when a mouse button is released.
    /// </summary>
    event EventHandler<MouseEventArgs>? MouseUp;

    /// <summary>
    /// Starts listening for keyboard and mouse events.
    /// </summary>
    void Start();

    /// <summary>
    /// Stops listening and removes hooks.
    /// </summary>
    void Stop();

    /// <summary>
    /// Whether the service is currently listening for events.
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// Gets the currently held keys.
    /// </summary>
    HashSet<VirtualKey> GetCurrentlyHeldKeys();
}
