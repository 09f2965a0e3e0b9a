using IxraTix.Core.Models;

namespace IxraTix.Core.Interfaces;

/// <summary>
/// Interface for the trigger detection and haptic event generation engine.
/// Processes input events and matches them against the active profile.
/// </summary>
public interface ITriggerEngine
{
    /// <summary>
    /// Event fired when a trigger matches and a haptic event should occur.
    /// </summary>
    event EventHandler<HapticTriggeredEventArgs>? HapticTriggered;

    /// <summary>
    /// Gets whether the engine is currently enabled and processing.
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// Gets the currently active profile.
    /// </summary>
    GameProfile? ActiveProfile { get; }

    /// <summary>
    /// Processes a keyboard event.
    /// </summary>
    /// <param name="key">The virtual key that was pressed or released</param>
    /// <param name="isDown">True if pressed, false if released</param>
    /// <param name="modifiers">Current modifier keys (Ctrl, Shift, Alt, Win)</param>
    void ProcessKeyEvent(VirtualKey key, bool isDown, HashSet<VirtualKey> modifiers);

    /// <summary>
    /// Processes a mouse button event.
    /// </summary>
    /// <param name="button">The mouse button that was pressed or released</param>
    /// <param name="isDown">True if pressed, false if released</param>
    /// <param name="modifiers">Current modifier keys (Ctrl, Shift, Alt, Win)</param>
    void ProcessMouseEvent(MouseButton button, bool isDown, HashSet<VirtualKey> modifiers);

    /// <summary>
    /// Sets the active profile for trigger matching.
    /// </summary>
    /// <param name="profile">The profile to activate, or null to clear</param>
    void SetActiveProfile(GameProfile? profile);

    /// <summary>
    /// Enables or disables trigger processing.
    /// </summary>
    /// <param name="enabled">Whether to enable the engine</param>
    void SetEnabled(bool enabled);

    /// <summary>
    /// Resets the engine, clearing state and cooldown timestamps.
    /// </summary>
    void Reset();
}
