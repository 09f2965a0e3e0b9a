using IxraTix.Core.Models;

namespace IxraTix.Core.Interfaces;

/// <summary>
/// Interface for managing game profiles.
/// Handles CRUD operations, persistence, and process-to-profile mapping; change events fire
/// after the change is saved.
/// </summary>
public interface IProfileManager
{
    /// <summary>
    /// Event fired when profiles collection changes.
    /// </summary>
    event EventHandler<ProfileChangedEventArgs>? ProfilesChanged;

    /// <summary>
    /// Event fired when active profile changes.
    /// </summary>
    event EventHandler<ProfileChangedEventArgs>? ActiveProfileChanged;

    /// <summary>
    /// Gets all profiles.
    /// </summary>
    IReadOnlyList<GameProfile> Profiles { get; }

    /// <summary>
    /// Gets the currently active profile (if any).
    /// </summary>
    GameProfile? ActiveProfile { get; }

    /// <summary>
    /// Loads all profiles from disk.
    /// </summary>
    void LoadProfiles();

    /// <summary>
    /// Saves all profiles to disk.
    /// </summary>
    void SaveProfiles();

    /// <summary>
    /// Creates a new profile.
    /// </summary>
    /// <param name="exePath">Exe path to associate with profile</param>
    /// <param name="displayName">Display name for profile</param>
    /// <returns>The created profile</returns>
    GameProfile CreateProfile(string exePath, string displayName);

    /// <summary>
    /// Updates an existing profile.
    /// </summary>
    /// <param name="profile">The profile to update</param>
    void UpdateProfile(GameProfile profile);

    /// <summary>
    /// Deletes a profile.
    /// </summary>
    /// <param name="profileId">The profile ID to delete</param>
    void DeleteProfile(string profileId);

    /// <summary>
    /// Sets the active profile.
    /// </summary>
    /// <param name="profileId">The profile ID to activate, or null to clear</param>
    void SetActiveProfile(string? profileId);

    /// <summary>
    /// Gets a profile by exe path (case-insensitive).
    /// </summary>
    /// <param name="processPath">The process exe path</param>
    /// <returns>Matching profile or null if not found</returns>
    GameProfile? GetProfileForProcess(string processPath);

    /// <summary>
    /// Gets a profile by ID.
    /// </summary>
    /// <param name="profileId">The profile ID</param>
    /// <returns>Matching profile or null if not found</returns>
    GameProfile? GetProfileById(string profileId);
}
