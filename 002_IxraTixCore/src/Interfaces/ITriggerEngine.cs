using IxraTix.Core.Models;

namespace IxraTix.Core.Interfaces;

/// <summary>
/// Interface for the trigger engine that converts input events into haptic feedback.
/// 
/// Manages the logic for:
/// - Checking held modifier keys for modifier+key combinations
/// - Repeat-while-held behavior for TriggerOnHold
/// - Per-mapping cooldown tracking
/// </summary>
public interface ITriggerEngine
{
    /// <summary>
    /// Event raised when a haptic pattern should be triggered.
    /// </summary>
    event EventHandler<HapticTriggeredEventArgs>? HapticTriggered;

    /// <summary>
    /// Whether the trigger engine is currently enabled.
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// Current active profile for trigger mapping.
    /// </summary>
    GameProfile? ActiveProfile { get; }

    /// <summary>
    /// Sets the enabled state of the trigger engine.
    /// </summary>
    void SetEnabled(bool enabled);

    /// <summary>
    /// Sets the active profile for trigger mapping.
    /// </summary>
    void SetActiveProfile(GameProfile? profile);

    /// <summary>
    /// Resets all tracking state (cooldowns, hold repeats).
    /// </summary>
    void Reset();

    /// <summary>
    /// Processes a keyboard key event.
    /// </summary>
    void ProcessKeyEvent(VirtualKey key, bool isDown, HashSet<VirtualKey> modifiers);

    /// <summary>
    /// Processes a mouse button event.
    /// </summary>
    void ProcessMouseEvent(MouseButton button, bool isDown, HashSet<VirtualKey> modifiers);
}
