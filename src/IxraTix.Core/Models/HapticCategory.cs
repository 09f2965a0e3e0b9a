namespace IxraTix.Core.Models;

/// <summary>
/// Categories of haptic events that can be sent to the haptic plugin.
/// </summary>
public enum HapticCategory
{
    /// <summary>
    /// Reload, pickup, respawn - pre-programmed collision haptic feedback.
    /// </summary>
    Collision,

    /// <summary>
    /// Death, round end - state change haptic feedback.
    /// </summary>
    StateChange,

    /// <summary>
    /// Low health, boost refilled - alert haptic feedback.
    /// </summary>
    Alert,

    /// <summary>
    /// Match start, pod boost - pattern haptic feedback.
    /// </summary>
    Pattern
}
