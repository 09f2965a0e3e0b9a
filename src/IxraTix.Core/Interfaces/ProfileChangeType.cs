namespace IxraTix.Core.Interfaces;

/// <summary>
/// Types of changes that can occur to profiles.
/// </summary>
public enum ProfileChangeType
{
    /// <summary>
    /// A new profile was created.
    /// </summary>
    Created,

    /// <summary>
    /// An existing profile was updated.
    /// </summary>
    Updated,

    /// <summary>
    /// A profile was deleted.
    /// </summary>
    Deleted,

    /// <summary>
    /// A profile was activated (became the current game profile).
    /// </summary>
    Activated,

    /// <summary>
    /// A profile was deactivated.
    /// </summary>
    Deactivated
}
