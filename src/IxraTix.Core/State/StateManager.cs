/*
 * Keeps one shared AppState behind a lock and hands out only clones, so callers never touch the
 * live object. Each setter takes the lock, clones the old state, applies its change and raises
 * StateChanged with before and after clones and a change type. The master, profile and plugin
 * setters return early when nothing changes; the license setter always raises.
 */
using IxraTix.Core.Interfaces;
using IxraTix.Core.Models;

namespace IxraTix.Core.State;

/// <summary>
/// Thread-safe application state manager.
/// </summary>
public class StateManager : IStateManager
{
    private readonly object _lock = new();
    /// <summary>
    /// Live state; read or written only while holding _lock.
    /// </summary>
    private AppState _state = new();

    /// <inheritdoc />
    public event EventHandler<StateChangedEventArgs>? StateChanged;

    /// <inheritdoc />
    public AppState State
    {
        get
        {
            lock (_lock)
            {
                // A copy is returned so callers cannot mutate shared state outside the lock.
                return _state.Clone();
            }
        }
    }

    /// <inheritdoc />
    public void SetMasterEnabled(bool enabled)
    {
        lock (_lock)
        {
            if (_state.MasterEnabled == enabled)
                return;

            var previous = _state.Clone();
            _state.MasterEnabled = enabled;
            OnStateChanged(previous, _state.Clone(), StateChangeType.MasterToggle);
        }
    }

    /// <inheritdoc />
    public void SetActiveProfile(GameProfile? profile)
    {
        lock (_lock)
        {
            // Compares by Id, so a different object with the same Id, or null replacing null,
            // raises no event.
            if (_state.ActiveProfile?.Id == profile?.Id)
                return;

            var previous = _state.Clone();
            _state.ActiveProfile = profile;
            OnStateChanged(previous, _state.Clone(), StateChangeType.ProfileChanged);
        }
    }

    /// <inheritdoc />
    public void UpdateLicenseState(LicenseState state, int trialDaysRemaining = 0)
    {
        lock (_lock)
        {
            // With no equality check, every call raises LicenseChanged, even with identical
            // values.
            var previous = _state.Clone();
            _state.LicenseState = state;
            _state.TrialDaysRemaining = trialDaysRemaining;
            OnStateChanged(previous, _state.Clone(), StateChangeType.LicenseChanged);
        }
    }

    /// <inheritdoc />
    public void UpdatePluginConnection(bool isConnected)
    {
        lock (_lock)
        {
            if (_state.IsPluginConnected == isConnected)
                return;

            var previous = _state.Clone();
            _state.IsPluginConnected = isConnected;
            OnStateChanged(previous, _state.Clone(), StateChangeType.PluginConnection);
        }
    }

    /// <summary>
    /// Called only while _lock is held, so subscribers run inside the lock on the calling thread.
    /// </summary>
    private void OnStateChanged(AppState previous, AppState current, StateChangeType changeType)
    {
        StateChanged?.Invoke(this, new StateChangedEventArgs
        {
            PreviousState = previous,
            NewState = current,
            ChangeType = changeType
        });
    }
}
