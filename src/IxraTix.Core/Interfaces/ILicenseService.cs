namespace IxraTix.Core.Interfaces;

/// <summary>
/// Interface for the license validation service.
/// </summary>
public interface ILicenseService
{
    /// <summary>
    /// Event raised when the license state changes.
    /// </summary>
    event EventHandler<LicenseStateChangedEventArgs>? StateChanged;

    /// <summary>
    /// Gets the current trial days remaining.
    /// </summary>
    int TrialDaysRemaining { get; }

    /// <summary>
    /// Gets the current license state.
    /// </summary>
    LicenseState CurrentState { get; }

    /// <summary>
    /// Whether haptic feedback is currently allowed to activate.
    /// </summary>
    bool IsHapticAllowed { get; }

    /// <summary>
    /// Conflicting machine name if license conflict detected.
    /// </summary>
    string? ConflictingMachineName { get; }

    /// <summary>
    /// The currently active license key.
    /// </summary>
    string? ActiveLicenseKey { get; }

    /// <summary>
    /// Last error message from a failed operation.
    /// </summary>
    string? LastError { get; }

    /// <summary>
    /// Initializes the license service and validates the current state.
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Validates the current session state.
    /// </summary>
    Task<LicenseState> ValidateSessionAsync();

    /// <summary>
    /// Activates a license key.
    /// </summary>
    Task<ActivationResult> ActivateAsync(string licenseKey);

    /// <summary>
    /// Transfers an existing license to this machine.
    /// </summary>
    Task<TransferResult> TransferLicenseAsync(string licenseKey);

    /// <summary>
    /// Deactivates the current license.
    /// </summary>
    Task<bool> DeactivateAsync();

    /// <summary>
    /// Starts periodic license heartbeat check.
    /// </summary>
    void StartHeartbeat();

    /// <summary>
    /// Stops periodic license heartbeat check.
    /// </summary>
    void StopHeartbeat();

    /// <summary>
    /// Triggers immediate revalidation check.
    /// </summary>
    void TriggerRevalidation();
}
