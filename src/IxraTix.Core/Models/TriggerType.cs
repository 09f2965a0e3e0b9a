namespace IxraTix.Core.Models;

/// <summary>
/// Types of input triggers supported by IxraTix.
/// </summary>
public enum TriggerType
{
    /// <summary>
    /// Keyboard key (with optional modifiers).
    /// </summary>
    Keyboard,

    /// <summary>
    /// Mouse button.
    /// </summary>
    MouseButton
}
