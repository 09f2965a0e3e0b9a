using IxraTix.Core.Models;

namespace IxraTix.Core.Interfaces;

/// <summary>
/// Interface for managing application state.
/// Coordinates state changes and fires events for subscribers.
/// </summary>
public interface IStateManager
{
    /// <summary>
    /// Event fired when any state changes.
    /// </summary>
    event EventHandler<StateChangedEventArgs> StateChanged;

    /// <summary>
    /// Gets the current application state.
    /// </summary>
    AppState State { get; }

    /// <summary>
    /// Enables or disables the engine.
    /// </summary>
    /// <param name="enabled">Whether to enable the engine</param>
    void SetMasterEnabled(bool enabled);

    /// <summary>
    /// Sets the active profile.
    /// </summary>
    /// <param name="profile">The profile to activate, or null to clear</param>
    void SetActiveProfile(GameProfile? profile);

    /// <summary>
    /// Updates the license state.
    /// </summary>
    /// <param name="state">The new license state</param>
    /// <param name="trialDaysRemaining">Days remaining in trial (if applicable)</param>
    void UpdateLicenseState(LicenseState state, int trialDaysRemaining = 0);

    /// <summary>
    /// Updates the plugin connection status.
    /// </summary>
    /// <param name="isConnected">Whether the plugin is connected</param>
    void UpdatePluginConnection(bool isConnected);
}
