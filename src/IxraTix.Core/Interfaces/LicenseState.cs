namespace IxraTix.Core.Interfaces;

/// <summary>
/// States for the license validation lifecycle.
/// </summary>
public enum LicenseState
{
    /// <summary>
    /// Unknown state (not yet loaded).
    /// </summary>
    Unknown,

    /// <summary>
    /// Trial is active (within the trial period).
    /// </summary>
    TrialActive,

    /// <summary>
    /// Trial has expired.
    /// </summary>
    TrialExpired,

    /// <summary>
    /// License is valid (licensed).
    /// </summary>
    Licensed,

    /// <summary>
    /// License key is invalid or has been revoked.
    /// </summary>
    LicenseRevoked,

    /// <summary>
    /// System is offline (cannot validate license).
    /// </summary>
    Offline
}
