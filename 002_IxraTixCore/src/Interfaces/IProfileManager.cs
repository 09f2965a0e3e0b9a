using IxraTix.Core.Models;

namespace IxraTix.Core.Interfaces;

/// <summary>
/// Profile storage and lookup by running process; change events fire after the change is saved.
/// </summary>
public interface IProfileManager
{
    event EventHandler<ProfileChangedEventArgs>? ProfilesChanged;
    event EventHandler<ProfileChangedEventArgs>? ActiveProfileChanged;
    
    IReadOnlyList<GameProfile> Profiles { get; }
    GameProfile? ActiveProfile { get; }
    
    void LoadProfiles();
    void SaveProfiles();
    GameProfile CreateProfile(string exePath, string displayName);
    void UpdateProfile(GameProfile profile);
    void DeleteProfile(string profileId);
    void SetActiveProfile(string? profileId);
    GameProfile? GetProfileForProcess(string processPath);
    GameProfile? GetProfileById(string profileId);
}
