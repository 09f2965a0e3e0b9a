/*
 * Snapshot of the application's top-level state: the master switch, the active profile, the
 * license state, trial days and the plugin connection.
 */
using IxraTix.Core.Interfaces;

namespace IxraTix.Core.Models;

public class AppState
{
    public bool MasterEnabled { get; set; } = true;
    public GameProfile? ActiveProfile { get; set; }
    public LicenseState LicenseState { get; set; }
    public int TrialDaysRemaining { get; set; }
    public bool IsPluginConnected { get; set; }

    /// <summary>
    /// Shallow copy: value fields are copied, but ActiveProfile still refers to the same
    /// GameProfile, so edits to that profile show through both copies.
    /// </summary>
    public AppState Clone()
    {
        return new AppState
        {
            MasterEnabled = MasterEnabled,
            ActiveProfile = ActiveProfile,
            LicenseState = LicenseState,
            TrialDaysRemaining = TrialDaysRemaining,
            IsPluginConnected = IsPluginConnected
        };
    }
}
