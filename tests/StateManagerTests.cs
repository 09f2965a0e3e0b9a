/*
 * Records every StateChanged event into a list through a handler attached in the constructor, then
 * checks the order, change type and before/after snapshots the manager reports. Each test gets a
 * fresh manager, so the assertions also pin its starting state: master enabled, no profile,
 * license Unknown and plugin disconnected.
 */
using IxraTix.Core.Interfaces;
using IxraTix.Core.Models;
using IxraTix.Core.State;

namespace IxraTix.Tests;

public class StateManagerTests
{
    private readonly StateManager _manager = new();
    /// <summary>
    /// Filled in event order, so indices 0 to 3 in the first test follow the order of the setter
    /// calls.
    /// </summary>
    private readonly List<StateChangedEventArgs> _changes = new();

    public StateManagerTests()
    {
        _manager.StateChanged += (_, e) => _changes.Add(e);
    }

    [Fact]
    public void EachSetterRaisesItsChangeOnceWithBothSnapshots()
    {
        var profile = new GameProfile { DisplayName = "Shooter" };

        _manager.SetMasterEnabled(false);
        _manager.SetActiveProfile(profile);
        _manager.UpdateLicenseState(LicenseState.TrialActive, 5);
        _manager.UpdatePluginConnection(true);

        Assert.Equal(
            new[] { StateChangeType.MasterToggle, StateChangeType.ProfileChanged, StateChangeType.LicenseChanged, StateChangeType.PluginConnection },
            _changes.Select(c => c.ChangeType));
        Assert.True(_changes[0].PreviousState!.MasterEnabled);
        Assert.False(_changes[0].NewState!.MasterEnabled);
        Assert.Null(_changes[1].PreviousState!.ActiveProfile);
        Assert.Same(profile, _changes[1].NewState!.ActiveProfile);
        Assert.Equal(LicenseState.Unknown, _changes[2].PreviousState!.LicenseState);
        Assert.Equal(LicenseState.TrialActive, _changes[2].NewState!.LicenseState);
        Assert.Equal(5, _changes[2].NewState!.TrialDaysRemaining);
        Assert.False(_changes[3].PreviousState!.IsPluginConnected);
        Assert.True(_changes[3].NewState!.IsPluginConnected);
    }

    [Fact]
    public void SettingTheSameValueAgainRaisesNothing()
    {
        var profile = new GameProfile();
        _manager.SetActiveProfile(profile);
        // Drops the event raised by the setup call so only the repeated sets are checked.
        _changes.Clear();

        // Master starts enabled and the plugin starts disconnected, so both calls repeat the
        // current values.
        _manager.SetMasterEnabled(true);
        // A different instance with the same Id is expected to count as the same profile and raise
        // no ProfileChanged.
        _manager.SetActiveProfile(new GameProfile { Id = profile.Id });
        _manager.UpdatePluginConnection(false);

        Assert.Empty(_changes);
    }
}
