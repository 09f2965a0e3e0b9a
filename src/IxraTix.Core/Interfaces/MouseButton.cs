namespace IxraTix.Core.Interfaces;

/// <summary>
/// Represents mouse button identifiers.
/// </summary>
public enum MouseButton
{
    /// <summary>
    /// Values are explicit, so reordering members keeps each button's number.
    /// </summary>
    Left = 0,
    Right = 1,
    Middle = 2,
    XButton1 = 3,
    XButton2 = 4
}
